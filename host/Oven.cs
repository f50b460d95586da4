// The scene objects and prefabs for the oven, the almanac, the overlays and the mixer.
using System;
using TMPro;
using UnityEngine;

namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        /// <summary>
        /// Builds the oven, mixer, almanac, overlay and ledger as scene objects first. Then, with
        /// BuildingAssets on, it builds the particles and the pickable prefabs through OvenItem,
        /// whose states the spider's oven path mirrors.
        /// </summary>
        static void Oven()
        {
            // PatientManager receives the same references to the oven, lever, burn-sheet, mixer
            // and ledger skeletons as the owning managers.
            var pm = Manager<PatientManager>();

            // the oven: its door takes burnable objects, its chute drops objects into the room, its lever empties the ash meter
            var oven = Manager<OvenManager>();
            GameObject ovenGO = Obj("oven", -8.3f, -3f);
            oven.ovenSkel = pm.ovenSkel = Skel(ovenGO);
            GameObject door = Obj("oven-door", 0f, 0f, ovenGO);
            door.tag = "attachmentArea";
            Circle<Collider2D>(door, 0.7f);
            // The "oven" name matches the areas that OvenBurnable and the spider's Pickable ask
            // for. OvenItem's attached state reads isOven to decide whether to call ObjectBurned.
            oven.ovenAttachmentArea = Add<AttachmentArea>(door, a => { a.areaName = "oven"; a.isOven = true; });
            Manager<ObjectSpawner>().ovenTransform = Obj("oven-chute", -6.8f, -1.5f).transform;
            GameObject lever = Obj("oven-lever", -8.8f, -0.5f);
            oven.ovenLeverSkel = pm.ovenLeverSkel = Skel(lever);
            oven.ovenLeverCollider = Circle<Collider2D>(lever, 0.4f);
            // The lever starts unclickable.
            oven.ovenLeverCollider.enabled = false;
            oven.ovenLeverHyperlink = Add<Hyperlink>(lever, h => { h.target = system; h.methodName = "LeverPulled"; });
            // The bar is a child of the meter, placed at the meter's origin.
            oven.ashBar = Obj("ash-bar", 0f, 0f, Obj("ash-meter", -7.4f, -1.2f));
            pm.burnSheetSkel = Skel(Obj("burn-sheet", -3f, 4.5f));

            // the mixer (acts 1-3): its button spawns the ingredient at the spout
            var mixer = Manager<MixerScript>();
            GameObject mixerGO = Obj("mixer", 6.8f, -3.2f);
            mixer.mixerSkel = pm.mixerSkel = Skel(mixerGO);
            GameObject mixerButton = Obj("mixer-button", 0f, 0.8f, mixerGO);
            Circle<Collider2D>(mixerButton, 0.35f);
            // The button starts inactive.
            mixer.mixerButtonHyperlink = Add<Hyperlink>(mixerButton, h => { h.target = system; h.methodName = "MixerButtonPressed"; h.isActive = false; });
            mixer.spawnPoint = Obj("mixer-spout", -0.8f, 0.4f, mixerGO).transform;
            // Matches the "mixer-brew" OvenItem path built below.
            mixer.ingredient = "mixer-brew";

            // the almanac: a book of 8 pages (1-5 the acts, 6-7 the quest scraps, 8 extra), its handle, bookmarks, arrows and newspapers
            var almanach = Manager<AlmanachManager>();
            GameObject book = Obj("almanach");
            almanach.skel = Skel(book, Anim("new-page", 0.6f, "0.3:change-page"), Anim("deactivate", 0.5f, "0.5:deactivated"));
            almanach.totalPages = 8;
            // Each code splits as act = q / 100 and position = q % 100; for example, 216 gives act
            // 2, position 16.
            int[] quests = { 117, 122, 216, 220, 301, 320, 413, 426, 510 };
            for (int page = 1; page <= 8; page++)
                for (int id = 1; id <= (page == 6 ? 5 : page == 7 ? 4 : page == 8 ? 2 : 3); id++)
                {
                    var scrap = new AlmanachManager.AlmanachScrap { page = page, id = id };
                    if (page == 6 || page == 7)
                    {
                        // Page 6 uses indices 0-4 and page 7 uses 5-8, so all nine codes are used;
                        // for example, page 7, id 2 gives index 6, code 320, act 3, position 20.
                        int q = quests[(page - 6) * 5 + id - 1];
                        scrap.isQuestScrap = true; scrap.questAct = q / 100; scrap.questPosition = q % 100;
                    }
                    almanach.scraps.Add(scrap);
                }
            for (int i = 1; i <= 5; i++)
            {
                almanach.skel.skeletonDataAsset.AddSlot("slot-" + i, null);
                // The slot bones are placed at x = -2 to 2.
                almanach.scrapSlotBones.Add(Obj("scrap-slot-" + i, i - 3f, 1f, book).transform);
            }
            GameObject handle = Obj("almanach-handle", 8.6f, -4.2f, book);
            almanach.handleColls.Add(Circle<Collider2D>(handle, 0.5f));
            almanach.handleColls[0].enabled = false;
            Add<Hyperlink>(handle, h => { h.target = system; h.methodName = "ClickHandle"; });
            for (int i = 1; i <= 8; i++)
            {
                // Copied so each bookmark's lambda keeps its own page number.
                int page = i;
                // Bookmark i sits at y = 3.5 - 0.7 × i, from 2.8 for page 1 down to -2.1 for page
                // 8.
                almanach.bookmarkColliders.Add(Button(Obj("bookmark-" + i, 4.6f, 3.5f - 0.7f * i, book), 0.3f, f => AlmanachManager.instance.ClickBookmark(page)));
            }
            Button(Obj("arrow-left", -3.5f, -4f, book), 0.3f, f => AlmanachManager.instance.ClickArrow(false));
            Button(Obj("arrow-right", 3.5f, -4f, book), 0.3f, f => AlmanachManager.instance.ClickArrow(true));
            for (int i = 1; i <= 6; i++)
            {
                int strip = i;
                GameObject newspaper = Obj("newspaper-" + i, -3.8f, 3.5f - 0.7f * i, book);
                // The buttonID matches the "birdletter-N" overlay objects added further down.
                Add<OverlayButton>(newspaper, b => { b.buttonID = "birdletter-" + strip; b.isAlmanachNewspaperButton = true; });
                // A click first records the strip in the almanac, then opens its overlay through
                // the same OverlayButton.
                almanach.newspaperColls.Add(Button(newspaper, 0.3f, f => { AlmanachManager.instance.PressNewspaperStrip(strip); f.GetComponent<OverlayButton>().ClickOverlayButton(); }));
                // Every strip starts disabled.
                almanach.newspaperColls[i - 1].enabled = false;
            }
            almanach.almanachBG = Add<SpriteFader>(Obj("almanach-bg", 0f, 0f, null, typeof(SpriteRenderer)));

            // the overlay: a background with an image, a skeleton or a text on it
            var overlay = Manager<OverlayManager>();
            GameObject bg = Obj("overlay-bg", 0f, 0f, null, typeof(SpriteRenderer));
            overlay.overlayBGFader = Add<SpriteFader>(bg);
            GameObject image = Obj("overlay-image", 0f, 0f, bg, typeof(SpriteRenderer));
            overlay.overlayImageRenderer = image.GetComponent<SpriteRenderer>();
            overlay.overlayImageFader = Add<SpriteFader>(image);
            GameObject text = Obj("overlay-text", 0f, 0f, bg);
            overlay.overlayText = Add<TextMeshProUGUI>(text);
            // The text object gets a SpriteFader too, like the background and the image.
            overlay.overlayTextFader = Add<SpriteFader>(text);
            // The buttonIDs here are the keys that OverlayButtons ask for. "patient-letter" and
            // "cursed-map" are also passed to OvenEye below.
            overlay.overlayObjects.Add(new OverlayManager.OverlayObject { buttonID = "patient-letter", image = OvenArt("letter-paper"), text = "Dear Doctor, the ink is gone, the quill is gone, only the itch remains. Burn this.", textAlignment = OverlayManager.TextAlignment.Left });
            foreach (string edible in new[] { "pill", "beetle", "gem", "jelly", "coin" })
                overlay.overlayObjects.Add(new OverlayManager.OverlayObject { buttonID = "challenge-edibles-" + edible, image = OvenArt("ledger-edibles-" + edible) });
            overlay.overlayObjects.Add(new OverlayManager.OverlayObject { buttonID = "cursed-map", spine = Skel(Obj("cursed-map-drawing", 0f, 0f, bg)) });
            overlay.overlayObjects.Add(new OverlayManager.OverlayObject { buttonID = "challenge-IK", spine = Skel(Obj("ledger-ik-page", 0f, 0f, bg)) });
            for (int i = 1; i <= 6; i++)
                overlay.overlayObjects.Add(new OverlayManager.OverlayObject { buttonID = "birdletter-" + i, image = OvenArt("newspaper-" + i), text = "The Train Gazette, issue " + i, textAlignment = OverlayManager.TextAlignment.Center });

            // the ledger, whose pages the edible and IK challenges open
            GameObject ledger = Obj("ledger", -2.6f, -4.4f);
            // One ledger is shared: the same skeleton, collider and OverlayButton are set on the
            // overlay, edible and IK managers.
            overlay.ledgerSkel = pm.ledgerSkel = Skel(ledger);
            overlay.ledgerButtonColl = Circle<Collider2D>(ledger, 0.5f);
            // The ledger starts unclickable.
            overlay.ledgerButtonColl.enabled = false;
            var ledgerButton = Add<OverlayButton>(ledger);
            Add<Hyperlink>(ledger, h => h.methodName = "ClickOverlayButton");
            var edibles = Manager<EdibleManager>();
            var ik = Manager<IKManager>();
            edibles.ledgerSkel = ik.ledgerSkel = overlay.ledgerSkel;
            edibles.ledgerColl = ik.ledgerColl = overlay.ledgerButtonColl;
            edibles.ledgerButton = ik.ledgerButton = ledgerButton;

            // The particles below are built inside this span as well.
            Engine.BuildingAssets = true;
            almanach.scrapConfetti = Particles("scrap-confetti");
            almanach.scrapEffect = Particles("scrap-effect");

            // the scraps: picked up, they go into the almanac
            foreach (string type in new[] { "ash", "quest" })
                OvenItem("scrap-" + type, f => { AlmanachManager.instance.PickupScrap(type == "ash", f.gameObject); f.GetComponent<StatusManager>().SymptomCured(); }, go =>
                {
                    Skel(go);
                    go.AddComponent<ScrapScript>().typeOfScrap = type;
                    go.GetComponent<StatusManager>().particlesOnCured = false;
                });

            // burnables: a thorn pulled from the patient (cured when picked), a letter and a map to look at and burn (cured when burned)
            OvenItem("thorn", f => f.GetComponent<StatusManager>().SymptomCured(), go =>
            {
                Skel(go);
                // The thorn's build runs after OvenItem has added the PickableObject that
                // OvenBurnable reads.
                OvenBurnable(go, 2);
                var status = go.GetComponent<StatusManager>();
                status.toolNeeded = "hand";
                status.curedEffect = CuredEffect.Animation;
                status.curedAnimation = "pulled";
                // A pulled thorn plays "pulled" but is not destroyed and keeps its colliders.
                status.destroyAfterCured = status.disableCollidersOnCured = false;
            }, true);
            // The letter and the map can both be burned and looked at through the eye, worth 4 and
            // 3 ash.
            OvenItem("patient-letter", null, go => { OvenBurnable(go, 4); OvenEye(go, "patient-letter"); });
            OvenItem("cursed-map", null, go => { OvenBurnable(go, 3); OvenEye(go, "cursed-map"); });
            // the mixer's brew starts unlocked (nothing else unlocks it); picked, it lets the recipe go on; burned, it is gone
            var brew = OvenItem("mixer-brew", f => BlockManager.instance.StopBreak(), go => OvenBurnable(go, 1, false)).GetComponent<PlayMakerFSM>().states;
            var loose = brew.Find(s => s.name == "unlocked");
            // The state object itself is moved, so its actions stay. Transitions refer to states
            // by name and are not affected.
            brew.Remove(loose);
            brew.Insert(0, loose);

            // the epilogue's bun: fed to the patient
            OvenItem("special/bun", null, go => go.GetComponent<StatusManager>().isEdible = true).GetComponent<PlayMakerFSM>()
                .AddState("eaten", f => PatientManager.instance.OneBunFed(), 0.2f).AddTransition("*", "eaten", "eaten").AddTransition("eaten", "FINISHED", "despawned");
            Engine.BuildingAssets = false;
        }

        // A pickable object: unlocked it can be picked (pinned where it is, or loose); picked, dropped and attached as the hand
        // does it; attached in the oven it burns, is cured and goes.
        static GameObject OvenItem(string path, Action<PlayMakerFSM> onPicked, Action<GameObject> build, bool pinned = false)
        {
            // On unlock the item calls SetPickable with the value of pinned.
            GameObject item = Symptom(path, "cured", f => f.GetComponent<PickableObject>().SetPickable(pinned), go =>
            {
                Circle<Collider2D>(go, 0.3f, false);
                var body = go.AddComponent<Rigidbody2D>();
                body.isKinematic = true;
                // A drag of 10 strongly damps any velocity the body gets.
                body.drag = 10f;
                go.AddComponent<PickableObject>().hyperlink = go.AddComponent<Hyperlink>();
                // Runs last, after the collider, the body and the PickableObject exist, which
                // OvenBurnable and the other builders rely on.
                build(go);
            });
            // onPicked may be null, as several callers pass.
            item.GetComponent<PlayMakerFSM>().AddState("picked", onPicked).AddState("dropped")
                .AddState("attached", f => { if (f.GetComponent<PickableObject>().attachmentArea.GetComponent<AttachmentArea>().isOven) OvenManager.instance.ObjectBurned(); })
                .AddState("burned", f => { f.GetComponent<StatusManager>().SymptomCured(); UnityEngine.Object.Destroy(f.gameObject); })
                .AddTransition("*", "picked", "picked").AddTransition("*", "dropped", "dropped").AddTransition("*", "attached", "attached").AddTransition("attached", "burned", "burned");
            // Returned so callers can add further states, such as the pill's and the bun's
            // "eaten".
            return item;
        }

        // The eye that shows the item's overlay when the hand comes near.
        static void OvenEye(GameObject go, string overlayID)
        {
            GameObject eye = Obj("eye", 0f, 0f, go);
            Skel(eye);
            Circle<Collider2D>(eye, 0.25f);
            // The overlayID must equal a buttonID in the OverlayManager list; the 0.8 offset is
            // upward.
            Add<OverlayButton>(eye, b => { b.buttonID = overlayID; b.isEye = true; b.centerPointOffset = new Vector3(0f, 0.8f, 0f); });
            Add<Hyperlink>(eye, h => h.methodName = "ClickOverlayButton");
        }

        // Into the oven it may go; a counted burnable must be burned before the next patient.
        static void OvenBurnable(GameObject go, int ash, bool counted = true)
        {
            // With counted false, the item can still go into the oven but is not marked burnable.
            go.GetComponent<StatusManager>().isBurnable = counted;
            var pickable = go.GetComponent<PickableObject>();
            pickable.ashValue = ash;
            // Unlike the areas added by Pickable, this one is added without setting snap.
            pickable.attachmentAreas.Add(new PickableObject.WantedAttachmentArea { areaName = "oven" });
        }

        /// <summary>
        /// The returned Sprite carries nothing but the given name.
        /// </summary>
        static Sprite OvenArt(string name) { return new Sprite { name = name }; }
    }
}
