using UnityEngine;

namespace Gardador.Toolkit.UI
{
    /// <summary>
    /// The screens are this object's children, each named by its GameObject's name.
    /// </summary>
    public class MainMenu : MonoBehaviour
    {
        private GameObject current;

        /// <summary>
        /// Shows the named screen and hides the others; the others are hidden first.
        /// </summary>
        public void Show(string screenName)
        {
            current = null;
            for (int i = 0; i < transform.childCount; i++)
            {
                GameObject screen = transform.GetChild(i).gameObject;
                if (screen.name == screenName)
                {
                    current = screen;
                }
                else
                {
                    screen.SetActive(false);
                }
            }

            if (current)
            {
                current.SetActive(true);
            }
        }

        public void HideAll(bool keepCurrent)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                GameObject screen = transform.GetChild(i).gameObject;
                if (keepCurrent && screen == current)
                {
                    continue;
                }
                screen.SetActive(false);
            }

            if (!keepCurrent)
            {
                current = null;
            }
        }
    }
}
