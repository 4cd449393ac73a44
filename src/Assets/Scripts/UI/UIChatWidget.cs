/*
 * Chat panel that fades between hidden and showing opacity and sends typed messages for the local
 * player. It shows while the input field is selected, while hovered, or for a few seconds after
 * the mouse leaves or a message arrives. Incoming messages rebuild the whole text from
 * ChatService.ChatLogs and force layout rebuilds, and Update scrolls to the bottom when the
 * content height changes. Without a local player the panel is fully transparent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIChatWidget : MonoBehaviour
{
    /// <summary>
    /// True only while the message field is the EventSystem's selected object.
    /// </summary>
    public bool active
    {
        get
        {
            return EventSystem.current.currentSelectedGameObject == MessageField.gameObject;
        }
    }
    public bool showing { get; private set; }
    public bool mouseHover { get; private set; }

    public void SetMouseHoverState(bool state)
    {
        if (!state)
        {
            // When the mouse leaves, the panel keeps showing for 2 more seconds.
            hideDelayTimer = 2;
        }
        mouseHover = state;
    }


    [Header("Effects")]
    public CanvasGroup canvasGroup;
    [Range(0, 1f)]
    public float HiddenOpacity = 0.25f;
    [Range(0, 1f)]
    public float ShowingOpacity = 1f;
    public float TransitionSpeed = 5;

    private float opacity;

    [Header("UI")]
    public TMP_InputField MessageField;
    public TMP_Text MessageText;
    public ScrollRect scrollView;
    public LayoutGroup[] layouts;

    private float hideDelayTimer = 0;

    public static UIChatWidget instance;

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        MessageText.text = "";

        ChatService.OnReceiveMessage.AddListener((message, fx) =>
        {
            // A new message keeps the panel showing for 3 seconds.
            hideDelayTimer = 3;

            MessageText.text = "";
            int i = 0;
            foreach (string line in ChatService.ChatLogs)
            {
                MessageText.text += (i == 0 ? "" : "\n") + line;
                i++;
            }

            // Layouts are rebuilt immediately so the content height reflects the new text when
            // Update next compares it.
            for (int i2 = 0; i2 < layouts.Length; i2++)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(layouts[i2].GetComponent<RectTransform>());
            }
        });
    }

    float viewHeight;

    // Update is called once per frame
    void Update()
    {
        if (Player.GetLocal())
        {
            // Showing is computed before the timer is decremented.
            showing = active || mouseHover || hideDelayTimer > 0;

            if (hideDelayTimer > 0)
            {
                hideDelayTimer -= Time.deltaTime;
            }

            // Lerping by TransitionSpeed * deltaTime each frame eases the opacity toward its
            // target rather than moving it linearly.
            opacity = Mathf.Lerp(opacity, showing ? ShowingOpacity : HiddenOpacity, TransitionSpeed * Time.deltaTime);
            canvasGroup.alpha = opacity;

            // Without the sendChatMessage permission, the field is disabled and the placeholder
            // shows a red notice.
            MessageField.interactable = Player.GetLocal().permissions.sendChatMessage;
            ((TMP_Text)MessageField.placeholder).text = Player.GetLocal().permissions.sendChatMessage ? "Type message..." : "<color=#FF0000>Chat disabled";

            // Return sends only while the panel is showing and the field has text; the field is
            // then cleared and reactivated so typing can continue.
            if (showing && Input.GetKeyDown(KeyCode.Return) && !string.IsNullOrEmpty(MessageField.text))
            {
                Player.GetLocal().Cmd_SendChatMessage(MessageField.text);
                MessageField.text = "";
                MessageField.ActivateInputField();
            }

            if (viewHeight != scrollView.content.rect.height)
            {
                // A normalizedPosition of (0, 0) is the bottom of the ScrollRect. viewHeight holds
                // the last height, so the view jumps only when the height changes.
                scrollView.normalizedPosition = new Vector2(0, 0);
                viewHeight = scrollView.content.rect.height;
            }
        }
        else
        {
            canvasGroup.alpha = 0;
        }

    }
}
