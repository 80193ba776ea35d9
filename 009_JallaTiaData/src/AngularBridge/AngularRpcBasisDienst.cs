using System;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace JallaTia.Data.AngularBridge
{
    /// <summary>
    /// Basis-Implementierung, die die manuelle Methoden-Suche vereinfacht.
    /// </summary>
    public abstract class AngularRpcBasisDienst : IAngularRpcDienst
    {
        public abstract string DienstName { get; }

        /// <summary>
        /// Parameters are matched by name against the members of the JSON object. A missing
        /// parameter gets its default value or null, and a missing value-type parameter makes
        /// Invoke fail. Method name case is ignored.
        /// </summary>
        public async Task<object> MethodeAusfuehrenAsync(string methodenName, JsonElement parameter)
        {
            // Suche die passende Methode im konkreten Dienst per Reflection
            MethodInfo? methode = this.GetType().GetMethod(methodenName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (methode == null || !IstDienstMethode(methode))
                throw new Exception($"Die Methode '{methodenName}' wurde im Dienst '{DienstName}' nicht gefunden.");

            // Parameter der Methode analysieren (Name und Typ)
            ParameterInfo[] zielParameter = methode.GetParameters();
            object[] aufrufParameter = new object[zielParameter.Length];

            for (int i = 0; i < zielParameter.Length; i++)
            {
                ParameterInfo pInfo = zielParameter[i];

                // Suche den Wert im JSON-Objekt anhand des Parameter-Namens
                if (parameter.ValueKind != JsonValueKind.Undefined && parameter.TryGetProperty(pInfo.Name, out JsonElement jsonWert))
                {
                    // Wandle das JSON-Element automatisch in den erforderlichen C#-Typ um
                    aufrufParameter[i] = JsonSerializer.Deserialize(jsonWert.GetRawText(), pInfo.ParameterType);
                }
                else
                {
                    // Fallback: Falls der Parameter fehlt, versuche einen Standardwert zu setzen
                    aufrufParameter[i] = pInfo.HasDefaultValue ? pInfo.DefaultValue : null!;
                }
            }

            // Methode aufrufen (unterstützt sowohl synchrone als auch asynchrone Rückgaben)
            var ergebnis = methode.Invoke(this, aufrufParameter);

            // For a Task, the result is read through Result after awaiting. If the task type has
            // no Result property, null is returned.
            if (ergebnis is Task task)
            {
                await task;
                var ergebnisEigenschaft = task.GetType().GetProperty("Result");
                return ergebnisEigenschaft?.GetValue(task) ?? null!;
            }

            return ergebnis ?? null!;
        }

        /// <summary>
        /// Only methods introduced by a derived service can be called. Inherited object methods,
        /// overrides and property accessors are rejected, so they cannot be reached through RPC.
        /// </summary>
        private static bool IstDienstMethode(MethodInfo methode)
        {
            // Nur Methoden, die im konkreten Dienst selbst eingeführt wurden (keine Property-Accessoren,
            // keine von object oder der Basisklasse geerbten bzw. überschriebenen Methoden)
            Type? ursprungsTyp = methode.GetBaseDefinition().DeclaringType;
            return ursprungsTyp != null
                && !methode.IsSpecialName
                && ursprungsTyp != typeof(AngularRpcBasisDienst)
                && typeof(AngularRpcBasisDienst).IsAssignableFrom(ursprungsTyp);
        }
    }
}
