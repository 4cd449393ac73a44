/*
 * Creates toolbar slots from a template on the first update, then refreshes each slot's highlight
 * and item sprite.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIToolbar : MonoBehaviour
{
    public UIToolbarSlot slotTemplate;

    List<UIToolbarSlot> generatedSlots = new();

    void GenerateSlots(int slotCount)
    {
        // The slot count is fixed by the first call; later calls reuse the same slots.
        if (generatedSlots.Count == 0)
        {
            for (int i = 0; i < slotCount; i++)
            {
                UIToolbarSlot slot = Instantiate(slotTemplate.gameObject, transform).GetComponent<UIToolbarSlot>();
                slot.Init(i);
                generatedSlots.Add(slot);
            }
        }
    }

    public void UpdateSlots(Block[] items, int selected)
    {
        GenerateSlots(items.Length);

        for (int i = 0; i < items.Length; i++)
        {
            // Only the slot at index selected is highlighted; a selected value outside the range
            // highlights none.
            generatedSlots[i].UpdateVisual(i == selected, items[i].name);
        }
    }
}
