// The scene objects and prefabs for health and death, the end of an act, story events, the end and the epilogue.
using System.Collections.Generic;
using Colorful;
using TMPro;
using UnityEngine;

namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        static void Story()
        {
            var pm = Manager<PatientManager>();
            var window = Manager<WindowManager>();
            var acts = Manager<BlockManager>().actRecipeLists;

            // the event block's symptom: unlocked, it names its event to the patient manager and is done
            Engine.BuildingAssets = true;
            Symptom("special/event-symptom", "fired", f => { PatientManager.instance.SpecialEvent(f.FsmVariables.GetFsmString("eventName").Value); f.SendEvent("fired"); });
            Engine.BuildingAssets = false;

            // the window: each act's last patient ends with its transition (its "transition" event lets the act change),
            // the title card, the drape whose "load-act" loads the next act; act 5's comets darken the room
            string[] ends = { "transition-a1a2", "transition-a2a3", "transition-a3a4", "act-4-end" };
            string[] titles = { "Act II", "Act III", "Act IV", "Act V" };
            var anims = new List<(string, float, string[])> { Anim("act-5-comets", 6f, "2:darken-room", "4:transition") };
            for (int act = 1; act <= 4; act++)
            {
                anims.Add(Anim(ends[act - 1], 5f, "3:transition"));
                window.windowTransitions.Add(new WindowManager.WindowTransition
                {
                    act = act, position = acts[act - 1].recipeList.Count, changeActAfterEndTransition = true, drapeTimer = 0.5f,
                    transitionTitle = titles[act - 1], transitionDelay = 0.5f, endTransitionAnim = ends[act - 1], endWindowTarget = "act-" + (act + 1) + "-loop",
                });
            }
            window.windowSkel = Skel(Obj("window", 0f, 3f), anims.ToArray());
            window.largeCenteredText = Add<SpriteFader>(Obj("large-centered-text", 0f, 0f, null, typeof(TextMeshProUGUI)));
            pm.drapeSkel = Skel(Obj("drape"), Anim("idle", 4f, "1.5:load-act"));
            pm.patientRenderer = Player.Find("patient").GetComponent<Renderer>();

            // the camera's image effects of the gloom and the bosses, off until they are called
            GameObject cam = Player.Find("Main Camera");
            var quack = Manager<QuackBGScript>();
            quack.vignette1 = Add<ContrastVignette>(cam, v => v.enabled = false);
            quack.vignette2 = Add<ContrastVignette>(cam, v => v.enabled = false);
            quack.bossVintageFilter = Add<VintageFast>(cam, v => v.enabled = false);

            // the end: the black and credits overlays, the two credits pages with the rising thanks, the epilogue's customers
            pm.blackOverlay = Add<SpriteFader>(Obj("black-overlay", 0f, 0f, null, typeof(SpriteRenderer)));
            pm.creditsOverlay = Add<SpriteFader>(Obj("credits-overlay", 0f, 0f, null, typeof(SpriteRenderer)));
            pm.creditsEnd1 = Obj("credits-end-1");
            pm.creditsEnd2 = Obj("credits-end-2");
            pm.creditsEndSpriteFaders1.Add(Add<SpriteFader>(Obj("credits-page-1", 0f, 0f, pm.creditsEnd1, typeof(SpriteRenderer))));
            pm.creditsEndSpriteFaders2.Add(Add<SpriteFader>(Obj("credits-page-2", 0f, 0f, pm.creditsEnd2, typeof(SpriteRenderer))));
            pm.thanksRect = Add<RectTransform>(Obj("thanks", 0f, 0f, pm.creditsEnd1), r => r.localPosition = new Vector3(0f, 1.22f, 0f));
            pm.creditsEnd1.SetActive(false);
            pm.creditsEnd2.SetActive(false);
            pm.skipBellList.Add(new PatientManager.SkipBell { act = 5, pos = 26 });
            for (int act = 1; act <= 5; act++)
                for (int pos = 1; pos <= (act < 5 ? acts[act - 1].recipeList.Count : 20); pos++) pm.allowedEpiloguePositionsOriginal[act - 1].list.Add(pos);
            Manager<SavegameSystem>().persistentTriggers.Add(new SavegameSystem.PersistentTrigger { triggerID = "last-birdletter" });
        }
    }
}
