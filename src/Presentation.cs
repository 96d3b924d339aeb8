namespace A4Office;

using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// A PowerPoint presentation held open in a session; every operation runs
/// against the same model.
/// </summary>
public sealed class Presentation : IDisposable
{
    private const string SlideEngine = "p2";
    private readonly Session _session;
    private int _requestId;

    public string Source { get; }

    private Presentation(Session session, string source)
    {
        _session = session;
        Source = source;
        JsonNode? handshake = JsonNode.Parse(session.Handshake());
        // A null handshake, a missing engine field or any other engine value all reject the
        // session before the deck is used.
        if (handshake?["engine"]?.ToString() != SlideEngine)
        {
            throw Workbook.Rejected(session, "presentation handshake is incompatible");
        }
    }

    public static Presentation Open(string path) => new(Session.Open(Engine.Presentation, System.IO.File.ReadAllBytes(path), System.IO.Path.GetFileName(path)), path);

    /// <summary>
    /// Sends one presentation operation as JSON and checks it, returning the
    /// response.
    /// </summary>
    private JsonNode Execute(string operation, object? parameters = null)
    {
        // The request id is incremented before use, so the first request sends 1, the second 2,
        // and so on for this instance.
        Dictionary<string, object?> body = new() { ["requestId"] = ++_requestId, ["op"] = operation };
        if (parameters != null)
        {
            body["params"] = parameters;
        }

        return Workbook.Checked(
            _session.Execute(JsonSerializer.Serialize(body)),
            operation);
    }

    /// <summary>Appends a slide.</summary>
    public Presentation AddSlide()
    {
        Execute("slide_add", new { });
        return this;
    }

    /// <summary>
    /// Number of slides, read from a deck snapshot.
    /// </summary>
    public int SlideCount =>
        Execute("deck_snapshot")["deck"]?["slides"]?.AsArray().Count ?? 0;

    /// <summary>Writes the deck to the given path, or back to its source.</summary>
    public string Save(string? path = null)
    {
        // With no path, the source deck file is overwritten.
        string target = path ?? Source;
        System.IO.File.WriteAllBytes(target, _session.Save());
        return target;
    }

    public void Dispose() => _session.Dispose();
}
