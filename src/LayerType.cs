/*
 * What a layer holds: an image, a PDF page or a CAD drawing (as a PDF page or as line objects).
 * Saved in project files by number, so the order stays.
 */
public enum LayerType
{
    Image,
    PDF,
    CAD
}
