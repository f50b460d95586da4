/*
 * Loads symptom prefabs from Resources, parents them under attachment slots and binds them to
 * their block, while keeping counters that other code reads: the z step, the number of hidden
 * symptoms, the autodetect status and a clothes state. Every spawn goes through SpawnSymptom,
 * which places, rotates, flips and sorts the new object, then marks its slot occupied. Potential
 * symptoms are collected by AddPotentialSymptomParser and only spawned by the next
 * PotentialSymptomSpawner call, which empties the collection. Symbiotic symptoms go onto
 * SymbioticSlots of another block's symptoms, and a per-type index carries the round-robin over
 * hosts from one call to the next until ResetSymbioticSpawnChain.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class SymptomManager : MonoBehaviour {
    [HideInInspector]
    public static SymptomManager instance;

    [HideInInspector]
    public float zIncrease = 0.01f;
    [HideInInspector]
    public int hiddenSymptomAmount = 0;
    [HideInInspector]
    public string hiddenSymptomsStatus = string.Empty;
    [HideInInspector]
    public string kordelState = string.Empty;

    private List<PotentialSymptom> potentialSymptoms = new List<PotentialSymptom>();
    /// <summary>
    /// Position in the host list reached by earlier SpawnSymbioticSymptoms calls, one for each
    /// type, so the next block continues from there instead of from the first host.
    /// </summary>
    private int ornamentChainIndex = 0;
    private int treasureChainIndex = 0;

    private BlockManager blockManager;
    private PatientManager patientManager;

    void Awake() {
        instance = this;
    }

    void Start() {
        blockManager = BlockManager.instance;
        patientManager = PatientManager.instance;
        patientManager.allAttachmentSlots.AddRange(FindObjectsOfType<SymptomAttachmentSlot>());
    }

    // path is below Resources/symptoms/, rotation "min/max" degrees of a random z-rotation, sortingOrder added to the slot's.
    public GameObject SpawnSymptom(string path, GameObject attachmentSlot, string rotation, Vector2 offset, int sortingOrder, string visibility, bool flipX, bool flipY, BlockManager.Block block, string listID = "") {
        GameObject prefab = Resources.Load("symptoms/" + path, typeof(GameObject)) as GameObject;
        GameObject symptom = Instantiate(prefab, attachmentSlot.transform);
        string[] angles = rotation.Split('/');
        symptom.transform.localPosition = new Vector3(offset.x, offset.y, -zIncrease);
        // Z angle is drawn between the two bounds: "-20/20" gives any angle from -20 to 20, and
        // "0/0" always gives 0. Both parts must be present and use a dot decimal.
        symptom.transform.localEulerAngles = new Vector3(0f, 0f, Random.Range(float.Parse(angles[0], CultureInfo.InvariantCulture), float.Parse(angles[1], CultureInfo.InvariantCulture)));
        zIncrease += 0.01f;
        Vector3 scale = symptom.transform.localScale;
        // Flipping negates the prefab's own scale on that axis, so a prefab scale of 2 becomes -2.
        symptom.transform.localScale = new Vector3(flipX ? -scale.x : scale.x, flipY ? -scale.y : scale.y, scale.z);

        SymptomAttachmentSlot slot = attachmentSlot.GetComponent<SymptomAttachmentSlot>();
        StatusManager statusManager = symptom.GetComponent<StatusManager>();
        statusManager.attachmentSlot = slot;
        foreach(Renderer renderer in symptom.GetComponent<RenderedParts>().renderers) {
            // Each renderer keeps its prefab order and adds the slot's order plus the passed
            // value. A target without a SymptomAttachmentSlot, such as a symbiotic slot, adds only
            // the passed value, which is why the symbiotic spawn includes the host slot's order
            // itself.
            renderer.sortingOrder += (slot != null ? slot.sortingOrder : 0) + sortingOrder;
        }
        if(slot != null) {
            slot.occSym = true;
            // Only symptoms on slots with a SymptomAttachmentSlot can set the clothes state or
            // mark a slot occupied.
            if(!statusManager.allowSpawnOnClothes && !patientManager.isNude && (slot.area.Contains("arm") || slot.area.Contains("torso"))) {
                kordelState = "init";
            }
        }
        if(block != null) {
            statusManager.SetBlock(block);
            block.blockObjects.Add(symptom);
        }
        if(visibility != "visible") {
            symptom.GetComponent<HiddenObject>().HideObject(visibility);
            if(visibility == "autodetect") {
                statusManager.doAutodetect = true;
                hiddenSymptomsStatus = "autodetect";
            }
            if(!statusManager.isPersistent) {
                hiddenSymptomAmount++;
            }
        }
        return symptom;
    }

    public void DespawnSymptom(GameObject symptom) {
        blockManager.spawnedSymptoms.Remove(symptom);
        Destroy(symptom);
    }

    #region POTENTIAL_SYMPTOMS
    // parameters of an "AddPotentialSymptom" step: symptom path, slot object name, rotation "min/max", offset "x/y".
    public void AddPotentialSymptomParser(List<string> parameters, string visibility) {
        string[] offset = parameters[3].Split('/');
        potentialSymptoms.Add(new PotentialSymptom {
            path = parameters[0],
            attachmentSlot = GameObject.Find(parameters[1]),
            rotation = parameters[2],
            offset = new Vector2(float.Parse(offset[0], CultureInfo.InvariantCulture), float.Parse(offset[1], CultureInfo.InvariantCulture)),
            visibility = visibility
        });
    }

    // Spawns amount of the gathered candidates on free slots, at random, and forgets the candidates.
    public void PotentialSymptomSpawner(int amount, BlockManager.Block block) {
        // Candidates are filtered by the occupied flag once, before any of them spawn. They are
        // shuffled and the first amount are taken. For example, with 5 gathered, 2 of them on
        // occupied slots and amount 4, 3 spawn.
        List<PotentialSymptom> candidates = potentialSymptoms.FindAll(p => !p.attachmentSlot.GetComponent<SymptomAttachmentSlot>().occSym);
        candidates.Shuffle();
        for(int i = 0; i < amount && i < candidates.Count; i++) {
            PotentialSymptom p = candidates[i];
            SpawnSymptom(p.path, p.attachmentSlot, p.rotation, p.offset, 250 * block.overrideSortingOrder, p.visibility, block.flipX, block.flipY, block);
        }
        // Unused candidates are discarded as well, so every batch must be gathered again before
        // the next call.
        potentialSymptoms.Clear();
    }

    private class PotentialSymptom {
        public string path;
        public GameObject attachmentSlot;
        public string rotation;
        public Vector2 offset;
        public string visibility;
    }
    #endregion

    #region SYMBIOTIC_SYMPTOMS
    // Spawns block.actualSpawnAmount symbiotic symptoms onto free SymbioticSlots of the target block's symptoms, one host
    // after the other; the chain goes on over consecutive blocks of the same type until ResetSymbioticSpawnChain.
    public void SpawnSymbioticSymptoms(string type, string symName, BlockManager.Block block, BlockManager.Block targetBlock, string rotation, Vector2 offset, string listID) {
        List<GameObject> hosts = targetBlock.blockObjects.FindAll(o => o != null);
        for(int i = 0; i < block.actualSpawnAmount && hosts.Count > 0; i++) {
            // The shared index keeps counting across calls and wraps with modulo. With 3 hosts and
            // the index at 4, host 1 is chosen and the index becomes 5.
            GameObject host = hosts[(type == "ornament" ? ornamentChainIndex++ : treasureChainIndex++) % hosts.Count];
            StatusManager hostStatus = host.GetComponent<StatusManager>();
            SymbioticSlot symbioticSlot = hostStatus.GetFreeSymbioticSlot(type, listID);
            // A host with no free slot of this type is dropped, and i is decremented, so the
            // attempt does not count toward the amount. The loop ends early once every host has
            // been dropped.
            if(symbioticSlot == null) {
                hosts.Remove(host);
                i--;
                continue;
            }
            int baseOrder = hostStatus.attachmentSlot != null ? hostStatus.attachmentSlot.sortingOrder : 0;
            // The symptom takes the host's visibility and is never flipped. Ornaments sort at the
            // host slot's order plus the host's sortingDepth, other types one below the host
            // slot's order.
            GameObject symptom = SpawnSymptom(symName, symbioticSlot.gameObject, rotation, offset, baseOrder + (type == "ornament" ? hostStatus.sortingDepth : -1), hostStatus.visibility, false, false, block, listID);
            StatusManager statusManager = symptom.GetComponent<StatusManager>();
            // SpawnSymptom set this to the symbiotic slot's own component. It is replaced with the
            // host's body slot, so the symptom counts as being on the same body slot as its host.
            statusManager.attachmentSlot = hostStatus.attachmentSlot;
            statusManager.hasSymbioticOwner = host;
            statusManager.symbioticType = type;
            hostStatus.ownedSymbioticSymptoms.Add(symptom);
            if(type == "ornament") {
                hostStatus.ownedOrnamentSymptomsCount++;
            }
        }
    }

    /// <summary>
    /// Any type other than "ornament" resets the treasure index.
    /// </summary>
    public void ResetSymbioticSpawnChain(string type) {
        if(type == "ornament") {
            ornamentChainIndex = 0;
        } else {
            treasureChainIndex = 0;
        }
    }
    #endregion
}
