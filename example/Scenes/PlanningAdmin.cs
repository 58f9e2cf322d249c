// The planning scene's Admin part (see Planning.cs): the admin control panel, its PIN box, four
// default button slots and the inactive template that custom buttons are cloned from. The panel is
// open when the scene loads: AdminControlPanel.Start finds a clone's label only in an active
// hierarchy (GetComponentInChildren); the first toggle hides it.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        static void BuildAdmin(GameObject manager, Transform canvas)
        {
            var admin = manager.GetComponent<AdminControlPanel>();
            admin.adminControlPanelUI = Ui.Panel("AdminControlPanel", canvas);
            admin.pinBox = Ui.Panel("PinBox", canvas, false);
            admin.pinInput = Ui.Input("PinInput", admin.pinBox.transform);
            var buttons = Ui.Panel("Buttons", admin.adminControlPanelUI.transform).transform;
            for (int i = 0; i < 4; i++) admin.defaultButtons[i] = Ui.Button("Default" + i, buttons).gameObject;
            var template = Ui.Button("CustomButton", buttons, "Custom");
            template.gameObject.AddComponent<Outline>();
            template.gameObject.SetActive(false);
            admin.templateCustomBtn = template.gameObject;
        }
    }
}
