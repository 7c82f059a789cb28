/*
 * Greys the button's child Text with DisabledColor whenever the Button is not interactable, and
 * restores the text's starting color when it becomes interactable again. Each frame compares
 * against the last seen state, so the color changes only on a switch.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UTNotifications
{
    [RequireComponent(typeof(Button))]
    public class ButtonHelper : MonoBehaviour
    {
        public Color DisabledColor = new Color(0.462f, 0.482f, 0.494f);
        private Button button;

        /// <summary>
        /// Starts true so that a button disabled from the beginning is greyed on the first Update.
        /// </summary>
        private bool lastInteractable = true;

        private Text text;

        private Color initialColor;

        private void Start ()
        {
            button = GetComponent<Button>();
            text = transform.GetComponentInChildren<Text>();
            initialColor = text.color;
        }

        private void Update ()
        {
            if (lastInteractable != button.interactable)
            {
                lastInteractable = button.interactable;
                text.color = lastInteractable ? initialColor : DisabledColor;
            }
        }
    }
}
