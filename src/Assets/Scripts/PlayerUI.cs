/*
 * A singleton HUD that forwards toolbar updates and lets F1 hide the UI in stages.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayerUI : MonoBehaviour
{
    public static PlayerUI instance;

    public GameObject GeneralUI;
    public GameObject ImporantUI;

    int uiMode = 0;

    [Header("Toolbar")]
    public UIToolbar toolbar;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        GeneralUI.SetActive(uiMode == 0);
        ImporantUI.SetActive(uiMode <= 1);

        // F1 cycles modes 0, 1, 2: mode 0 shows both groups, mode 1 shows only ImporantUI, and
        // mode 2 hides both.
        if(Input.GetKeyDown(KeyCode.F1))
            uiMode = uiMode == 2 ? 0 : uiMode+1;
    }

    public void UpdateToolbar(Block[] items, int selected)
    {
        toolbar.UpdateSlots(items, selected);
    }
}
