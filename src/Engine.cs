/*
 * Names the engine a session opens, with fixed numeric values.
 */
namespace A4Office;

public enum Engine
{
    Sheet = 0,
    Document = 1,
    Presentation = 2,
}
