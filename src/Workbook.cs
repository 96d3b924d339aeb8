/*
 * Opens a spreadsheet file in a native session and wraps it as a workbook. The constructor reads
 * the session's handshake JSON for a subset id and a map from sheet names to paths. Sheet access,
 * recalculation and saving all go through that one session. Checked turns a response without ok
 * true into an exception, and Rejected disposes the session before a failed construction throws.
 */
namespace A4Office;

using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// An Excel workbook held open in a session; every read and mutation runs
/// against the same model.
/// </summary>
public sealed class Workbook : IDisposable
{
    internal Session Session { get; }
    internal string SubsetId { get; }
    public string Source { get; }
    /// <summary>
    /// Ordinal comparison makes sheet names case-sensitive, so Sheet1 and sheet1 are distinct keys.
    /// </summary>
    private readonly Dictionary<string, string> _sheets = new(StringComparer.Ordinal);

    private Workbook(Session session, string source)
    {
        Session = session;
        Source = source;
        var handshake = JsonNode.Parse(session.Handshake())
            ?? throw Rejected(session, "workbook handshake is empty");
        // Recalculate targets this id, so a handshake without it disposes the session and fails
        // construction.
        SubsetId = handshake["subsetId"]?.GetValue<string>()
            ?? throw Rejected(session, "workbook handshake has no subsetId");
        if (handshake["workbookSheets"] is JsonArray sheets)
        {
            foreach (var entry in sheets)
            {
                if (entry?["name"] != null && entry["path"] != null)
                {
                    // Entries lacking a name or path are skipped, and a repeated name keeps the
                    // last path seen.
                    _sheets[entry["name"]!.ToString()] = entry["path"]!.ToString();
                }
            }
        }

        // The active sheet is used only when the list gave no sheets; with neither, SheetNames is
        // empty.
        if (_sheets.Count == 0)
        {
            var active = handshake["activeSheet"];
            if (active != null)
            {
                _sheets[active["name"]!.ToString()] = active["path"]!.ToString();
            }
        }
    }

    public static Workbook Open(string path) => new(Session.Open(Engine.Sheet, System.IO.File.ReadAllBytes(path), System.IO.Path.GetFileName(path)), path);

    public IEnumerable<string> SheetNames => _sheets.Keys;

    /// <summary>A sheet of the one shared workbook model (not a copy).</summary>
    public Worksheet Sheet(string name)
    {
        if (!_sheets.TryGetValue(name, out string? path))
        {
            throw new OfficeException($"sheet {name} not found");
        }

        // Each call builds a new Worksheet bound to this workbook and the stored path.
        return new Worksheet(this, name, path);
    }

    /// <summary>
    /// Recalculates every formula in the workbook.
    /// </summary>
    public Workbook Recalculate()
    {
        Checked(
            Session.Execute(JsonSerializer.Serialize(new { op = "calculate", targetId = SubsetId, scope = new { type = "workbook" }, range = (object?)null, sheet = (string?)null })),
            "recalculate workbook");
        return this;
    }

    /// <summary>
    /// Writes the workbook package to the given path, or back to its source.
    /// </summary>
    public string Save(string? path = null)
    {
        string target = path ?? Source;
        System.IO.File.WriteAllBytes(target, Session.Save());
        return target;
    }

    public void Dispose() => Session.Dispose();
    internal static JsonNode Checked(string text, string action)
    {
        var response = JsonNode.Parse(text);
        if (response == null)
        {
            throw new OfficeException(action + ": empty JSON");
        }

        if (response["ok"]?.GetValue<bool>() != true)
        {
            throw new OfficeException(action + " was refused");
        }

        return response;
    }

    internal static OfficeException Rejected(Session session, string message)
    {
        // The session is released here because a constructor that throws leaves the caller nothing
        // to dispose.
        session.Dispose();
        return new OfficeException(message);
    }
}
