/*
 * Wraps one native engine handle. Open pins the document bytes and the UTF-8 file name only while
 * engine_open runs, and keeps the handle it returns. Every later call passes that handle. Replies
 * come back as engine-owned Buffers, which Take copies into managed arrays before freeing them.
 * Handshake and Execute decode those arrays as UTF-8 text, while Save returns the raw bytes.
 */
namespace A4Office;

using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// One document held open in the native engine; each call crosses the boundary as a
/// <see cref="Buffer"/>, every returned one freed by the engine once copied.
/// </summary>
internal sealed class Session : IDisposable
{
    /// <summary>
    /// Every import below resolves against this one native library name.
    /// </summary>
    private const string Library = "a4engine";
    private nint _handle;

    private Session(nint handle) => _handle = handle;

    /// <summary>
    /// The nested Pass calls keep both arrays pinned, so their pointers stay valid only until
    /// engine_open returns.
    /// </summary>
    public static Session Open(Engine engine, byte[] data, string fileName) =>
        Pass(data, document => Pass(Encoding.UTF8.GetBytes(fileName), name => new Session(engine_open((int)engine, document, name))));

    public string Handshake() => Encoding.UTF8.GetString(Take(engine_handshake(_handle)));

    public string Execute(string json) =>
        Encoding.UTF8.GetString(Pass(Encoding.UTF8.GetBytes(json), request => Take(engine_execute(_handle, request))));

    /// <summary>The package bytes of the document as the engine holds it.</summary>
    public byte[] Save() => Take(engine_save(_handle));

    public void Dispose()
    {
        // A zero handle marks a closed session, so a second Dispose does nothing.
        if (_handle != 0)
        {
            engine_close(_handle);
            _handle = 0;
        }
    }

    /// <summary>
    /// The fixed block pins the array only for the duration of call, so the Buffer it builds must
    /// not outlive it. An empty array yields a zero Data pointer with a Len of 0.
    /// </summary>
    private static unsafe T Pass<T>(byte[] bytes, Func<Buffer, T> call)
    {
        fixed (byte* data = bytes)
        {
            return call(new Buffer { Data = (nint)data, Len = (nuint)bytes.Length });
        }
    }

    /// <summary>
    /// The bytes are copied out before engine_free, because after that call the buffer's memory is
    /// no longer readable.
    /// </summary>
    private static byte[] Take(Buffer buffer)
    {
        byte[] bytes = new byte[(int)buffer.Len];
        Marshal.Copy(buffer.Data, bytes, 0, bytes.Length);
        engine_free(buffer);
        return bytes;
    }

    [DllImport(Library)]
    private static extern nint engine_open(int engine, Buffer data, Buffer name);

    [DllImport(Library)]
    private static extern Buffer engine_handshake(nint session);

    [DllImport(Library)]
    private static extern Buffer engine_execute(nint session, Buffer request);

    [DllImport(Library)]
    private static extern Buffer engine_save(nint session);

    [DllImport(Library)]
    private static extern void engine_free(Buffer buffer);

    [DllImport(Library)]
    private static extern void engine_close(nint session);
}
