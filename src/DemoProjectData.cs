/*
 * Holds one demo project entry's index, buttons, name and thumbnail widgets, and its project and
 * thumbnail paths, with no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class DemoProjectData : MonoBehaviour
{
    public int demoIndex;
    public Button loadButton;
    public Button editProjectPathButton;
    public Button editThumbnailButton;
    public Text projectName;
    public Image thumbnailImage;
    public string projectPath;
    public string thumbnailPath;
}
