/*
 * Edits the saved username and color. It loads User.data into the fields, then on any change
 * builds a new UserData, saves it through User.ChangeData, and tints the preview and the cursor
 * sprite.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerCustomization : MonoBehaviour
{
    [Header("Username")]
    public TMP_InputField UsernameField;

    [Header("Color")]
    public Image ColorPreview;
    public Slider RedColor;
    public Slider GreenColor;
    public Slider BlueColor;

    private void Start()
    {
        UsernameField.text = User.data.name;
        RedColor.value = User.data.color.r;
        GreenColor.value = User.data.color.g;
        BlueColor.value = User.data.color.b;

        // Called once before the listeners are attached so the preview and cursor match the saved
        // data even before any edit.
        OnChange();

        UsernameField.onValueChanged.AddListener((val) => OnChange());
        RedColor.onValueChanged.AddListener((val) => OnChange());
        GreenColor.onValueChanged.AddListener((val) => OnChange());
        BlueColor.onValueChanged.AddListener((val) => OnChange());
    }

    private void OnChange()
    {
        // Slider values are used directly as 0–1 color channels, and alpha defaults to 1.
        Color newColor = new(RedColor.value, GreenColor.value, BlueColor.value);
        ColorPreview.color = newColor;

        User.ChangeData(new UserData()
        {
            name = UsernameField.text,
            color = newColor
        });

        // Requires a CursorController in the scene.
        FindObjectOfType<CursorController>().CursorSprite.color = newColor;
    }
}
