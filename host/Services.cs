// The scene objects and prefabs for the options, pause, cheats, bug report, analytics, Steam and links.
using System.Globalization;
using TMPro;
using Trello;
using UnityEngine;
using UnityEngine.UI;

namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        static void Services()
        {
            var menu = Manager<MenuSystem>();
            menu.menuBGDefaultFader = Add<SpriteFader>(Obj("menu-bg", 0f, 0f, null, typeof(SpriteRenderer)), f => { f.ignoreTimeScale = true; f.GetComponent<SpriteRenderer>().color = Color.clear; });
            menu.menuSystemCanvas = Add<Canvas>(Obj("menu-canvas"), c => c.sortingOrder = -600);
            menu.ingameMenu = Obj("ingame-menu");
            menu.volumeSliderIngame = Control<Slider>("volume-slider-ingame", menu.ingameMenu, "SetAudioVolume");
            menu.ingameMenu.SetActive(false);
            menu.volumeSliderMainMenu = Control<Slider>("volume-slider", null, "SetAudioVolume");
            menu.fullscreenToggle = Control<Toggle>("fullscreen-toggle", null, "ToggleFullscreen");
            menu.resDropdown = Control<TMP_Dropdown>("resolution-dropdown", null, "ChangeResolution");
            var pm = Manager<PatientManager>();
            pm.intendedPlatform = "Steam";
            if (pm.blackOverlay == null) pm.blackOverlay = Add<SpriteFader>(Obj("black-overlay", 0f, 0f, null, typeof(SpriteRenderer)), f => f.GetComponent<SpriteRenderer>().color = Color.clear);

            GameObject report = Obj("bug-report");
            var bug = Add<BugReportSystem>(report);
            bug.trello = Add<TrelloAPI>(report);
            bug.bugInputField = Control<TMP_InputField>("bug-input", report, null);
            bug.submitButton = Obj("submit-button", 0f, 0f, report);
            bug.loadingButton = Obj("loading-button", 0f, 0f, report);
            bug.successButton = Obj("success-button", 0f, 0f, report);
            bug.errorButton = Obj("error-button", 0f, 0f, report);
            foreach (GameObject b in new[] { bug.loadingButton, bug.successButton, bug.errorButton }) b.SetActive(false);
        }

        // A menu control with its On Value Changed wired to the method on "system".
        static T Control<T>(string name, GameObject parent, string method) where T : Component
        {
            GameObject go = Obj(name, 0f, 0f, parent);
            Add<UiControl>(go, u => u.method = method);
            return Add<T>(go);
        }
    }

    // Unity UI's part for a slider, toggle, dropdown or input field: the player's choice sets the control's value,
    // then its On Value Changed calls the method on "system" (a slider passes its value).
    public class UiControl : MonoBehaviour
    {
        public string method;

        public void Choose(string value)
        {
            object arg = null;
            if (GetComponent<Slider>() is Slider slider) arg = slider.value = float.Parse(value, CultureInfo.InvariantCulture);
            if (GetComponent<Toggle>() is Toggle toggle) toggle.isOn = bool.Parse(value);
            if (GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown) dropdown.value = int.Parse(value);
            if (GetComponent<TMP_InputField>() is TMP_InputField field) field.text = value;
            if (!string.IsNullOrEmpty(method)) GameObject.Find("system").SendMessage(method, arg);
        }
    }
}
