using OpenAI;
using OpenAI.Chat;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.AI;

/// <summary>
/// Thin wrapper around an OpenAI-compatible chat endpoint that always asks for a JSON object reply.
/// </summary>
public class AiClientWrapper
{
    private readonly ChatClient _client;

    // Vorkonfigurierte Endpunkte
    public const string EndpointOllama = "http://localhost:11434/v1";
    public const string EndpointOllamaCloud = "https://ollama.com/v1/";
    public const string EndpointOpenAi = "https://api.openai.com/v1";
    public const string EndpointGemini = "https://generativelanguage.googleapis.com/v1beta/openai/";

    /// <summary>
    /// Erstellt einen neuen AI-Client wrapper.
    /// </summary>
    /// <param name="baseUrl">Basis-URL des API-Endpunkts (z.B. EndpointOllama, EndpointOpenAi).</param>
    /// <param name="model">Modellname (z.B. "gpt-4", "llama3.1:8b").</param>
    /// <param name="apiKey">API-Key (kann für lokale Modelle wie Ollama leer bleiben).</param>
    public AiClientWrapper(string baseUrl, string model, string apiKey)
    {
        // new Uri throws on a null or relative baseUrl.
        var options = new OpenAIClientOptions
        {
            Endpoint = new Uri(baseUrl)
        };

        // Bei Ollama ist der API-Key oft nicht erforderlich, aber die Bibliothek verlangt einen nicht-leeren String.
        _client = new ChatClient(model, new System.ClientModel.ApiKeyCredential(apiKey), options);
    }

    /// <summary>
    /// Sendet eine Anfrage an das KI-Modell und gibt die Antwort als reinen Text zurück.
    /// </summary>
    /// <param name="userText">Die eigentliche Anfrage des Benutzers.</param>
    /// <param name="systemPrompt">Der System-Prompt, der das Modell über sein Verhalten instruiert.</param>
    /// <param name="reasoningEffortLevel">Gibt an, wie tief das Modell nachdenken soll.</param>
    /// <param name="imageBytes">Optional: Bytes eines zu scannenden Formulars (als JPG-Bytes).</param>
    public async Task<string> AnfrageStellen(string userText, string systemPrompt, ChatReasoningEffortLevel? reasoningEffortLevel, byte[]? imageBytes = null)
    {
        var messages = new List<ChatMessage>
        {
            new SystemChatMessage(systemPrompt)
        };

        // With an image, text and picture go in one user message, and the bytes are always
        // labelled JPEG.
        if (imageBytes != null)
        {
            messages.Add(new UserChatMessage(
                ChatMessageContentPart.CreateTextPart(userText),
                ChatMessageContentPart.CreateImagePart(BinaryData.FromBytes(imageBytes), "image/jpeg")
            ));
        }
        else
        {
            messages.Add(new UserChatMessage(userText));
        }

        

        var options = new ChatCompletionOptions()
        {
            ResponseFormat = ChatResponseFormat.CreateJsonObjectFormat() // Fordert explizit strukturiertes JSON
        };

        // Left unset when null, so the model's default applies.
        if (reasoningEffortLevel != null) options.ReasoningEffortLevel = reasoningEffortLevel;

        ChatCompletion response = await _client.CompleteChatAsync(messages, options);
        // Only the first content part is returned. An empty reply throws.
        return response.Content[0].Text;
    }
}
