/*
 * Stores objects of any type T as JSON text in SQLite tables, one row per object, and reads them
 * back by Id, by full scan or by a translated WHERE clause. GetCollection opens a
 * NoSQLiteCollection bound to a connection and a table. Its constructor creates the table (an Id
 * plus one JSON text column) and requires T to have a long Id property, which inserts, updates and
 * entity-based deletes read through reflection. EnsureIndex adds a virtual column computed by
 * json_extract and indexes it. Find passes the column names found by listIndexColumns to
 * JsonQueryBuilder, which turns a lambda predicate into SQL and reads such a column instead of
 * json_extract when its name is in that set. Where and DeleteMany instead load all rows and filter
 * them in memory.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Text;

namespace IXRITRA.Funktionen.Datenbank.SQLite
{
    public static class NoSQLiteConnectionExtensions
    {
        /// <summary>
        /// Prefix of the virtual columns that EnsureIndex adds. A property Name maps to column
        /// vIndex_Name, and JsonQueryBuilder recognises an indexed property by this same prefixed
        /// name.
        /// </summary>
        internal const string praefixNameVirtuelleIndexSpalte = "vIndex_";
        /// <summary>
        /// Name of the TEXT column that holds each serialized object. Table creation, every query
        /// and the json_extract calls all use it.
        /// </summary>
        internal const string jsonColumn = "jsonData";

        /// <summary>
        /// Each call builds a new collection, and its constructor runs CREATE TABLE IF NOT EXISTS,
        /// so the table exists before the collection is returned.
        /// </summary>
        public static NoSQLiteCollection<T> GetCollection<T>(this SqliteConnection cn, string name)
        {
            return new NoSQLiteCollection<T>(name, cn);
        }


        /// <summary>
        /// Overload that takes the SQL text. The argument-less call inside it still resolves to
        /// SqliteConnection's own CreateCommand.
        /// </summary>
        public static SqliteCommand CreateCommand(this SqliteConnection cn, string CommandText)
        {
            var cmd = cn.CreateCommand();
            cmd.CommandText = CommandText;
            return cmd;
        }



        /// <summary>
        /// Runs VACUUM, which rebuilds the database file to reclaim unused pages. Any error reaches
        /// the caller.
        /// </summary>
        public static void Vacuum(this SqliteConnection cn)
        {
            try
            {

                using (var cmd = CreateCommand(cn, $"VACUUM;"))
                    cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

            }
        }
    }


    /// <summary>
    /// Typed view of one SQLite table. The Id column mirrors T's Id property, and the JSON column
    /// holds the whole serialized object.
    /// </summary>
    public class NoSQLiteCollection<T>
    {
        public string tabellenName { get; private set; }

        internal SqliteConnection Cn { get; set; }

        /// <summary>
        /// Looked up once per collection by the exact name Id. The constructor rejects T unless
        /// this property exists and is Int64, which lets GetPrimärschlüssel unbox without further
        /// checks.
        /// </summary>
        internal PropertyInfo? IdProperty { get; } = typeof(T).GetProperty("Id");


        internal NoSQLiteCollection(string name, SqliteConnection cn)
        {
            tabellenName = name;
            this.Cn = cn;

            // Ensure the table exists
            using (var cmd = cn.CreateCommand())
            {
                // The table name is written into the SQL text unquoted and unparameterised, so it
                // must be a valid SQLite identifier.
                cmd.CommandText = $"CREATE TABLE IF NOT EXISTS {name} (Id INTEGER PRIMARY KEY AUTOINCREMENT, {NoSQLiteConnectionExtensions.jsonColumn} TEXT);";
                cmd.ExecuteNonQuery();
            }
            getTabellenIndex();
            // This check runs after table creation, so a T without a suitable Id still leaves the
            // table created in the database.
            if (IdProperty == null || IdProperty.PropertyType != typeof(Int64)) throw new Exception("keine Eigenschaft vom Namen Id und Typ LONG/INT64 gefunden");

        }


        private HashSet<string> getTabellenIndex()
        {
            HashSet<string> erg = new HashSet<string>();
            var virtualIndexPrefix = $"idx_{tabellenName}_virtual_";
            int startpos = virtualIndexPrefix.Length;

            using (var cmd = Cn.CreateCommand())
            {
                cmd.CommandText = $"PRAGMA index_list({tabellenName})";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader["name"].ToString()!.StartsWith(virtualIndexPrefix))
                        {
                            erg.Add(reader["name"].ToString()!.Remove(0, startpos));
                            break;
                        }
                    }
                }
            }

            return new HashSet<string>();
        }

        /// <summary>
        /// Recovers the virtual index column names by parsing the table's CREATE statement from
        /// sqlite_master. Returns an empty set when the table is missing or no definition matches.
        /// </summary>
        private HashSet<string> listIndexColumns()
        {

            HashSet<string> erg = new HashSet<string>();
            using (var cmd = Cn.CreateCommand())
            {
                // Abfrage des SQL-Befehls, der die Tabelle erstellt hat
                cmd.CommandText = "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @tableName";
                cmd.Parameters.AddWithValue("@tableName", tabellenName);

                var result = (string)cmd.ExecuteScalar();

                // Wenn eine tabelle mit diesem Namen existiert
                if (result != null)
                {
                    // Group 1 captures the word before "TEXT GENERATED ALWAYS AS (...) VIRTUAL",
                    // matched case-insensitively. A definition "vIndex_Name TEXT GENERATED ALWAYS
                    // AS (json_extract(jsonData, '$.Name')) VIRTUAL" yields vIndex_Name.
                    var pattern = $"(\\w+)\\s+TEXT\\s+GENERATED\\s+ALWAYS\\s+AS\\s+\\((.+)\\)\\s+VIRTUAL";
                    Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);

                    MatchCollection matches = regex.Matches(result);

                    if (matches.Count > 0)
                    {
                        foreach (Match match in matches)
                        {
                            erg.Add(match.Groups[1].Value);
                        }

                    }


                }
            }

            return erg;
        }



        /// <summary>
        /// Reverses EnsureIndex for one property by dropping the index and then the generated
        /// column in one transaction, so neither is removed alone. Any failure, including a
        /// selector that is not a property access, is written to the console and reported as false
        /// instead of being thrown.
        /// </summary>
        public bool DropIndex<K>(Expression<Func<T, K>> keySelector, bool unique = false)
        {
            try
            {
                // Überprüfung, ob es sich um einen Memberzugriff handelt
                if (!(keySelector.Body is MemberExpression memberExpression))
                {
                    throw new ArgumentException("Der Ausdruck muss ein Memberzugriff sein.");
                }

                // Versuch, die PropertyInfo zu erhalten
                if (!(memberExpression.Member is PropertyInfo propertyInfo))
                {
                    throw new ArgumentException("Der Ausdruck muss auf eine Eigenschaft zugreifen.");
                }
                string propertyName = propertyInfo.Name;

                // These names must match EnsureIndex exactly. For property Name in table Items
                // this gives column vIndex_Name and index idx_Items_vIndex_Name.
                string Spaltenname = $"{NoSQLiteConnectionExtensions.praefixNameVirtuelleIndexSpalte}{propertyName}";

                string indexName = $"idx_{tabellenName}_{Spaltenname}";

                using (var transaction = Cn.BeginTransaction())
                {
                    using (var cmd = Cn.CreateCommand())
                    {
                        // Index entfernen

                        cmd.CommandText = $"DROP INDEX IF EXISTS {indexName};";
                        // The index has to go first, since SQLite refuses to drop a column that an
                        // index still uses.
                        cmd.ExecuteNonQuery();



                        cmd.CommandText = $"ALTER TABLE {tabellenName} DROP COLUMN {Spaltenname}";
                        cmd.ExecuteNonQuery();

                    }
                    transaction.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim löschen des Indexes: " + ex.Message);
                return false;
            }
        }





        /// <summary>
        /// Makes a property queryable through an index. It adds a VIRTUAL generated column that
        /// evaluates json_extract on the JSON column, then indexes that column. Each step is
        /// skipped when its result already exists, so repeated calls change nothing. Errors are
        /// logged and return false.
        /// </summary>
        public bool EnsureIndex<K>(Expression<Func<T, K>> keySelector, bool unique = false)
        {
            try
            {
                // Überprüfung, ob es sich um einen Memberzugriff handelt
                if (!(keySelector.Body is MemberExpression memberExpression))
                {
                    throw new ArgumentException("Der Ausdruck muss ein Memberzugriff sein.");
                }

                // Versuch, die PropertyInfo zu erhalten
                if (!(memberExpression.Member is PropertyInfo propertyInfo))
                {
                    throw new ArgumentException("Der Ausdruck muss auf eine Eigenschaft zugreifen.");
                }
                string propertyName = propertyInfo.Name;

                string Spaltenname = $"{NoSQLiteConnectionExtensions.praefixNameVirtuelleIndexSpalte}{propertyName}";

                string indexName = $"idx_{tabellenName}_{Spaltenname}";
                // Only the property's own name enters the path, e.g. '$.Name', so the path
                // addresses a top-level JSON member named exactly like the C# property.
                string jsonPath = $"$.{propertyName}";

                using (var cmd = Cn.CreateCommand())
                {
                    // Spalte mit GENERATED ALWAYS AS hinzufügen

                    cmd.CommandText = $"PRAGMA table_info({tabellenName})";

                    bool vorhanden = false;

                    // Existence is decided from the parsed CREATE statement, because ADD COLUMN
                    // fails on a duplicate column name.
                    if (listIndexColumns().Contains(Spaltenname)) { vorhanden = true; }
                    if (!vorhanden)
                    {
                        // VIRTUAL columns are computed on read and need no backfill. This is why
                        // such a column can be added to a table that already holds rows; SQLite
                        // does not allow adding STORED generated columns this way.
                        cmd.CommandText = $"ALTER TABLE {tabellenName} ADD COLUMN {Spaltenname} GENERATED ALWAYS AS (json_extract({NoSQLiteConnectionExtensions.jsonColumn}, '{jsonPath}')) VIRTUAL";
                        cmd.ExecuteNonQuery();
                    }

                    // Prüfen, ob der Index existiert
                    cmd.CommandText = $"PRAGMA index_list({tabellenName})";
                    bool indexExists = false;
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Index names are compared exactly. The reader is closed before the
                            // same command is reused below.
                            if (reader["name"].ToString() == indexName)
                            {
                                indexExists = true;
                                break;
                            }
                        }
                    }

                    // Index hinzufügen
                    if (!indexExists)
                    {
                        // With unique set, rows whose JSON yields the same value for this property
                        // can no longer coexist, so an insert or update that repeats a value
                        // fails.
                        string iunique = unique ? "UNIQUE" : "";
                        cmd.CommandText = $"CREATE {iunique} INDEX {indexName} ON {tabellenName} ({Spaltenname})";
                        cmd.ExecuteNonQuery();
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Erstellen des Indexes: " + ex.Message);
                return false;
            }
        }







        /// <summary>
        /// Reads the Id through reflection. The cast holds because the constructor only admits an
        /// Int64 Id.
        /// </summary>
        internal long GetPrimärschlüssel(T entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity), "Entity kann nicht null sein.");
            }
            return (long)IdProperty!.GetValue(entity)!;

        }


        /// <summary>
        /// Inserts each new object in one transaction and assigns the Ids itself instead of relying
        /// on AUTOINCREMENT. Every item must arrive with Id 0 or less; otherwise the whole batch
        /// rolls back and the exception is rethrown. The assigned Id is written into the caller's
        /// object before serializing, so the JSON and the row agree.
        /// </summary>
        public List<long> InsertBulk(List<T> entitys)
        {
            List<long> erg = new List<long>();
            if (IdProperty != null)
            {
                using (var transaction = Cn.BeginTransaction())
                {
                    try
                    {
                        foreach (T item in entitys)
                        {
                            long? primär = GetPrimärschlüssel(item);
                            // Example: with MAX(Id) at 7, two new items get 8 and 9, and the
                            // method returns [8, 9]. MAX is read again for each item, so it sees
                            // the row inserted just before.
                            if (primär <= 0)
                            {
                                using (var cmd = Cn.CreateCommand())
                                {
                                    cmd.CommandText = $"SELECT MAX(Id) FROM {tabellenName};";
                                    object? ret = cmd.ExecuteScalar();
                                    // MAX over an empty table is NULL, which arrives as DBNull, so
                                    // the first Id becomes 1.
                                    if (ret == DBNull.Value) ret = 0L;
                                    primär = (long)ret!;
                                    primär++;
                                    IdProperty.SetValue(item, primär);



                                    // The row takes the Id written into the JSON, so both stay the same.
                                    cmd.CommandText = $"INSERT INTO {tabellenName} (Id, {NoSQLiteConnectionExtensions.jsonColumn}) VALUES(@id, @value); SELECT LAST_INSERT_ROWID();";
                                    cmd.Parameters.AddWithValue("@id", primär);
                                    cmd.Parameters.AddWithValue("@value", JsonSerializer.Serialize(item));

                                    // LAST_INSERT_ROWID returns the explicit Id just inserted, so
                                    // the value added to the result equals the one set on the
                                    // object.
                                    primär = (long)cmd.ExecuteScalar()!;


                                }
                                erg.Add(primär.Value);
                            }
                            else
                            {
                                throw new Exception("Primärschlüssel ist bereits mit ID >0 belegt.");
                            }

                        }
                        // An empty list commits nothing and returns an empty list.
                        transaction.Commit();
                        return erg;
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        throw ex;

                    }
                }
            }
            else
            {
                throw new Exception("Klasse besitzt keine Eigenschaft für den Primärschlüssel");
            }
        }

        /// <summary>
        /// Follows the same rules as InsertBulk for a single object. The returned Id has also been
        /// set on entity.
        /// </summary>
        public long Insert(T entity)
        {
            return InsertBulk(new[] { entity }.ToList()).FirstOrDefault();
        }

        /// <summary>
        /// Deserializes every row of the table; rows whose JSON column is NULL are skipped.
        /// </summary>
        public IEnumerable<T> FindAll()
        {
            var entities = new List<T>();
            using (var cmd = Cn.CreateCommand())
            {
                cmd.CommandText = $"SELECT {NoSQLiteConnectionExtensions.jsonColumn} FROM {tabellenName}";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var json = reader[NoSQLiteConnectionExtensions.jsonColumn] as string;
                        if (json != null)
                        {
                            entities.Add(JsonSerializer.Deserialize<T>(json)!);
                        }
                    }
                }
            }
            return entities;
        }



        /// <summary>
        /// Accepts any predicate, because it compiles the predicate and tests each deserialized row
        /// in memory. The cost is reading and deserializing the whole table. Find is the
        /// SQL-filtered alternative for the subset of expressions that JsonQueryBuilder handles.
        /// </summary>
        public IEnumerable<T> Where(Expression<Func<T, bool>> predExpr)
        {
            var pred = predExpr.Compile();
            var erg = new List<T>();

            using (var cmd = Cn.CreateCommand())
            {
                cmd.CommandText = $"SELECT {NoSQLiteConnectionExtensions.jsonColumn} FROM {tabellenName}";
                var rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    var itm = JsonSerializer.Deserialize<T>((string)rdr[NoSQLiteConnectionExtensions.jsonColumn])!;
                    if (pred(itm)) erg.Add(itm);
                }
                rdr.Close();
            }

            return erg;
        }

        /// <summary>
        /// Filters inside SQLite. The predicate becomes a WHERE clause that uses virtual index
        /// columns where listIndexColumns reports them. An unsupported expression throws
        /// NotSupportedException before any query runs. The statement selects *, and only the JSON
        /// column is read back.
        /// </summary>
        public IEnumerable<T> Find(Expression<Func<T, bool>> predExpr)
        {
            var sql = JsonQueryBuilder.GenerateJsonSelect<T>(predExpr, tabellenName, listIndexColumns());
            var erg = new List<T>();

            using (var cmd = Cn.CreateCommand())
            {
                cmd.CommandText = sql;
                var rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    var itm = JsonSerializer.Deserialize<T>((string)rdr[NoSQLiteConnectionExtensions.jsonColumn])!;
                    erg.Add(itm);
                }
                rdr.Close();
            }

            return erg;
        }






        public bool DeleteAll(long id)
        {
            return Delete(new[] { id }) > 0;
        }

        /// <summary>
        /// True when a row with that Id existed and was removed.
        /// </summary>
        public bool Delete(long id)
        {
            return Delete(new[] { id }) > 0;
        }


        /// <summary>
        /// Deletes by Id inside one transaction and returns the number of rows removed. Ids with no
        /// matching row add nothing to the count, and a failure rolls back all chunks.
        /// </summary>
        public int Delete(IEnumerable<long> idsToDelete)
        {
            var erg = 0;
            var ids = idsToDelete.ToList();
            using (var transaction = Cn.BeginTransaction())

            {
                try
                {
                    using (var cmd = Cn.CreateCommand())
                    {
                        while (ids.Count > 0)
                        {
                            // A chunk size of 999 keeps each statement within SQLite's default
                            // limit on host parameters. Example: 2500 Ids run as chunks of 999,
                            // 999 and 502, and the three row counts are summed.
                            var chunk = ids.Take(999).ToList();
                            ids.RemoveRange(0, chunk.Count);

                            var parameterNames = chunk.Select((id, index) => $"@ID{index}").ToList();
                            cmd.CommandText = $"DELETE FROM {tabellenName} WHERE ID IN ({string.Join(",", parameterNames)})";

                            for (int i = 0; i < chunk.Count; i++)
                            {
                                cmd.Parameters.AddWithValue($"@ID{i}", chunk[i]);
                            }
                            erg = erg + cmd.ExecuteNonQuery();
                            // Every chunk reuses the names @ID0, @ID1 and so on, so the previous
                            // chunk's parameters must be removed before the next ones are added.
                            cmd.Parameters.Clear();
                        }

                    }
                    transaction.Commit();
                    return erg;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Collects the matching Ids through Where, so any predicate works, then deletes them with
        /// one call to Delete(IEnumerable&lt;long&gt;). The read happens before that transaction,
        /// not inside it.
        /// </summary>
        public int DeleteMany(Expression<Func<T, bool>> predExpr)
        {
            var liste = Where(predExpr).Select(entity => GetPrimärschlüssel(entity)).ToList();


            return Delete(liste);
        }


        public bool Delete(T entity)
        {
            return Delete(GetPrimärschlüssel(entity));
        }
        /// <summary>
        /// Returns default(T), which is null for reference types, when no row has this Id or the
        /// row's JSON column is NULL.
        /// </summary>
        public T FindById(long id)
        {

            using (var cmd = Cn.CreateCommand())
            {
                cmd.CommandText = $"SELECT {NoSQLiteConnectionExtensions.jsonColumn} FROM {tabellenName} WHERE Id = @id";
                cmd.Parameters.AddWithValue("@id", id);
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        var json = reader[NoSQLiteConnectionExtensions.jsonColumn] as string;
                        if (json != null)
                        {
                            return JsonSerializer.Deserialize<T>(json)!;
                        }
                    }
                }
            }
            return default(T)!;
        }









        /// <summary>
        /// Deletes by each object's Id. A null entry throws ArgumentNullException from
        /// GetPrimärschlüssel while the Ids are collected, before the transaction begins.
        /// </summary>
        public int Delete(IEnumerable<T> entitys)
        {

            return Delete(entitys.Select(entity => GetPrimärschlüssel(entity)));
        }





        /// <summary>
        /// Overwrites the stored JSON of the row with the object's Id and never inserts. Returns
        /// false and rolls back when no such row exists, and throws when the Id is 0.
        /// </summary>
        public bool Update(T entity)
        {

            if (GetPrimärschlüssel(entity) == 0) throw new Exception("Primärschlüssel = 0");
            try
            {

                bool erg = false;
                using (var transaction = Cn.BeginTransaction())
                {
                    using (var cmd = Cn.CreateCommand())
                    {
                        cmd.CommandText = $"UPDATE {tabellenName} SET {NoSQLiteConnectionExtensions.jsonColumn}=@value WHERE Id = @id;";
                        cmd.Parameters.AddWithValue("@value", JsonSerializer.Serialize(entity));
                        cmd.Parameters.AddWithValue("@id", GetPrimärschlüssel(entity));
                        erg = cmd.ExecuteNonQuery() > 0;
                    }
                    if (erg) transaction.Commit();
                    else transaction.Rollback();
                }
                return erg;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }




        /// <summary>
        /// Inserts when the Id is 0, which also assigns a new Id to entity. Otherwise REPLACE INTO
        /// writes the row under the given Id, creating it or replacing the existing one. Any
        /// failure is wrapped in an exception that carries the original as its inner exception.
        /// </summary>
        public bool Upsert(T entity)
        {

            try
            {
                if (GetPrimärschlüssel(entity) == 0)
                {
                    Insert(entity);
                    return true;
                }
                using (var transaction = Cn.BeginTransaction())
                {
                    using (var cmd = Cn.CreateCommand())
                    {
                        // REPLACE removes a conflicting row and inserts a new one with the same
                        // Id, so the stored row matches the object whether or not it existed
                        // before.
                        cmd.CommandText = $"REPLACE INTO {tabellenName} (Id, {NoSQLiteConnectionExtensions.jsonColumn}) VALUES (@id, @value);";
                        cmd.Parameters.AddWithValue("@id", GetPrimärschlüssel(entity));
                        cmd.Parameters.AddWithValue("@value", JsonSerializer.Serialize(entity));
                        cmd.ExecuteNonQuery();
                    }

                    transaction.Commit();

                }

                return true;
            }
            catch (Exception ex)
            {


                throw new Exception("Fehler beim Upsert-Vorgang", ex);
            }
        }





    }






    /// <summary>
    /// Translates a lambda predicate into a SQLite SELECT over the JSON column by walking the
    /// expression tree recursively. Comparisons, &amp;&amp; and || become parenthesised SQL.
    /// Members reached from the lambda parameter become json_extract paths or index columns, and
    /// everything else is evaluated to a literal.
    /// </summary>
    public static class JsonQueryBuilder
    {
        /// <summary>
        /// This field is static, so it holds the index column set of the most recent
        /// GenerateJsonSelect call, which ParseMemberAccess reads while that call translates.
        /// </summary>
        private static HashSet<string> _index = new HashSet<string>();
        public static string GenerateJsonSelect<T>(Expression<Func<T, bool>> predicate, string tableName, HashSet<string> index)
        {
            _index = index;
            if (_index == null) _index = new HashSet<string>();
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));

            // Example: x => x.Name == "A" && x.Age > 3 gives SELECT * FROM Items WHERE
            // ((json_extract(jsonData, '$.Name') = 'A') AND (json_extract(jsonData, '$.Age') >
            // 3)). With vIndex_Age in the set, the second part reads (vIndex_Age > 3).
            var sql = new StringBuilder($"SELECT * FROM {tableName} WHERE ");
            var conditions = ParseExpression(predicate.Body, NoSQLiteConnectionExtensions.jsonColumn);
            sql.Append(conditions);

            return sql.ToString();
        }

        /// <summary>
        /// Only the listed node types are handled. !=, !, method calls and type conversions reach
        /// the default branch and throw NotSupportedException.
        /// </summary>
        private static string ParseExpression(Expression expression, string jsonColumn)
        {
            switch (expression.NodeType)
            {
                case ExpressionType.Equal:
                    return ParseBinaryExpression((BinaryExpression)expression, "=", jsonColumn);
                case ExpressionType.AndAlso:
                    return ParseBinaryExpression((BinaryExpression)expression, "AND", jsonColumn);
                case ExpressionType.OrElse:
                    return ParseBinaryExpression((BinaryExpression)expression, "OR", jsonColumn);
                case ExpressionType.LessThan:
                    return ParseBinaryExpression((BinaryExpression)expression, "<", jsonColumn);
                case ExpressionType.LessThanOrEqual:
                    return ParseBinaryExpression((BinaryExpression)expression, "<=", jsonColumn);
                case ExpressionType.GreaterThan:
                    return ParseBinaryExpression((BinaryExpression)expression, ">", jsonColumn);
                case ExpressionType.GreaterThanOrEqual:
                    return ParseBinaryExpression((BinaryExpression)expression, ">=", jsonColumn);
                case ExpressionType.MemberAccess:
                    return ParseMemberAccess((MemberExpression)expression, jsonColumn);
                case ExpressionType.Constant:
                    return ParseConstantExpression((ConstantExpression)expression);
                default:
                    throw new NotSupportedException($"Expression type {expression.NodeType} is not supported");
            }
        }

        private static string ParseBinaryExpression(BinaryExpression expression, string sqlOperator, string jsonColumn)
        {
            var left = ParseExpression(expression.Left, jsonColumn);
            // Both sides are translated in place, so the order of a comparison is kept: 3 < x.Age
            // becomes (3 < json_extract(jsonData, '$.Age')).
            var right = ParseExpression(expression.Right, jsonColumn);

            // "= NULL" is never true in SQL; a comparison with null is written "IS NULL".
            return $"({left} {(right == "NULL" && sqlOperator == "=" ? "IS" : sqlOperator)} {right})";
        }

        private static string ParseMemberAccess(MemberExpression expression, string jsonColumn)
        {
            // A member not reached from the lambda's parameter (a captured local or field) is a value, not a JSON path.
            Expression wurzel = expression;
            while (wurzel is MemberExpression m) wurzel = m.Expression;
            // In x => x.Age > limit with a local limit, the chain ends at the closure's
            // ConstantExpression, so limit is evaluated now and written as its value. A static
            // member's chain ends at null and is evaluated the same way.
            if (!(wurzel is ParameterExpression))
                return ParseConstantExpression(Expression.Constant(Expression.Lambda(expression).Compile().DynamicInvoke(), expression.Type));

            // A member named Count is read as the length of a JSON array: x.Tags.Count becomes
            // json_array_length(json_extract(jsonData, '$.Tags')). expression.Expression must
            // itself be a member access, or the cast throws.
            if (expression.Member.Name == "Count")
            {
                // Annahme: Der Ausdruck ist wahrscheinlich von der Form 'contract.vp.Count'
                var exp1 = (MemberExpression)expression.Expression!; // Der 'vp' Teil des Ausdrucks
                return $"json_array_length(json_extract({jsonColumn}, '$.{exp1.Member.Name}'))";
            }
            else if (_index.Contains($"{NoSQLiteConnectionExtensions.praefixNameVirtuelleIndexSpalte}{expression.Member.Name}"))
            {
                // The set holds column names with the prefix, so the lookup adds it. A match reads
                // the indexed virtual column instead of extracting the value from the JSON again.
                return $"{NoSQLiteConnectionExtensions.praefixNameVirtuelleIndexSpalte}{expression.Member.Name}";
            }
            else
            {
                return $"json_extract({jsonColumn}, '$.{expression.Member.Name}')";
            }
        }

        private static string ParseConstantExpression(ConstantExpression expression)
        {
            // Numbers are written as SQL reads them, with a dot, whatever the device's culture; null
            // as NULL, and a date as the text that the JSON column holds.
            if (expression.Value == null) return "NULL";
            // System.Text.Json writes a DateTime as a quoted ISO 8601 string. Trimming the quotes
            // leaves the same text the serializer stored in the JSON, so the comparison is between
            // strings formatted the same way.
            if (expression.Value is DateTime) return $"'{JsonSerializer.Serialize(expression.Value).Trim('"')}'";
            // Single quotes inside strings are doubled, so O'Brien becomes 'O''Brien'.
            return expression.Type == typeof(string) ? $"'{expression.Value?.ToString()?.Replace("'", "''")}'" : Convert.ToString(expression.Value, System.Globalization.CultureInfo.InvariantCulture)!;
        }
    }
}
