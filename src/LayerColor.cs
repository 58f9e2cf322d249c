/*
 * The colour effect applied to a layer; saved in project files by number, so the order stays.
 */
public enum LayerColor
{
    Default,
    White,
    Green,
    Blue,
    Red,
    Magenta
}
