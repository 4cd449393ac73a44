/*
 * One toolbar slot that shows a selection color and the item's sprite; when clicked, it tells the
 * local player to select this slot's index.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIToolbarSlot : MonoBehaviour
{
    public Image BackgroundImage;
    public Image ItemSprite;

    public Color DeselectedColor = new(0, 0, 0, 0.5f);
    public Color SelectedColor = new(1, 1, 1, 0.5f);

    int myIndex;

    public void Init(int myIndex)
    {
        this.myIndex = myIndex;
    }

    public void UpdateVisual(bool selected, string item)
    {
        BackgroundImage.color = selected ? SelectedColor : DeselectedColor;
        // An unknown item name leaves the previous sprite in place.
        if (Block.Exists(item)) ItemSprite.sprite = Block.Load(item).sprite;
    }

    public void SelectMe()
    {
        Player.GetLocal().SelectItem(myIndex);
    }
}
