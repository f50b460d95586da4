/*
 * Creates gameplay objects from prefabs under Resources "symptoms/" at several spawn points: the
 * patient's hand, two mouth transforms and the oven. Oven spawns share a queue: SpawnObjects
 * instantiates every copy at once and flags block objects as in the spawn queue, then DropQueue
 * releases them one at a time with a downward push and a pause based on object size. Objects join
 * a BlockManager.Block through StatusManager.SetBlock and the block's blockObjects list. Edible
 * spawns reuse SpawnObjects and then give one randomly chosen object the curing animation and the
 * others numbered animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;

public class ObjectSpawner : MonoBehaviour
{
    [HideInInspector] public Transform ovenTransform;
    
    private BlockManager blockManager;
    private PatientManager patientManager;
    
    public Transform patientHand;
    /// <summary>
    /// Set true at the start of a patient spawn; the hand routine waits while it stays true, for up
    /// to 0.4 s, so clearing it from elsewhere ends the wait early.
    /// </summary>
    [HideInInspector] public bool patientObjectSpawnPause = false;
    
    [HideInInspector] public static ObjectSpawner instance;

    /// <summary>
    /// Pauses DropQueue makes after releasing a small, medium or large object.
    /// </summary>
    float delaySmall = 0.03f;
    float delayMedium = 0.08f;
    float delayLarge = 0.25f;

    void Awake()
    {
        instance = this;
    }
    
    void Start()
    {
        blockManager = BlockManager.instance;
        patientManager = PatientManager.instance;
    }
    
    void Update()
    {
        // Debug key: S drops one "scrap-ash" from the oven without any block.
        if (patientManager.debugsEnabled)
        {
            if (Input.GetKeyDown("s")) //DEBUG
            {
                SpawnObjectsVoid("scrap-ash", 1, false, Vector3.zero);
            }    
        }
    }
    
    public void SpawnObjectsPatient(string objectName, BlockManager.Block addToBlock, string anim, int amount)
    {
        StartCoroutine(SpawnObjectsPatientRoutine(objectName, addToBlock, anim, amount));
    }

    public IEnumerator SpawnObjectsPatientRoutine(string objectName, BlockManager.Block addToBlock, string anim, int amount)
    {
        // The "empty" animation clears the flag at once, so the wait loop below is skipped and the
        // objects are released within this same call.
        patientObjectSpawnPause = true;
        
        if (anim != "empty")
        {
            PatientAnimation.instance.SetAnimation(0, "give", false);
        } else
        {
            patientObjectSpawnPause = false;
        }
        
        MasterAudio.PlaySound("slap-failed");
        
        string path = "symptoms/" + objectName;

        GameObject chosenObject = Resources.Load(path, typeof(GameObject)) as GameObject;

        List<GameObject> spawnedObjects = new List<GameObject>();

        for (int i = 0; i < amount; i++)
        {
            // Each copy starts as a child of the hand at zero local position and unit scale, so it
            // follows the hand until it is released.
            spawnedObjects.Add(Instantiate(chosenObject, patientHand.position, Quaternion.identity));

            if (addToBlock != null)
            {
                spawnedObjects[i].GetComponent<StatusManager>().SetBlock(addToBlock);
                addToBlock.blockObjects.Add(spawnedObjects[i]);
            }

            spawnedObjects[i].transform.SetParent(patientHand);
            spawnedObjects[i].transform.localPosition = Vector3.zero;
            spawnedObjects[i].transform.localScale = Vector3.one;
        }

        // The countdown uses Time.deltaTime, which is 0 at timeScale 0, so the 0.4 s limit does
        // not advance while the game is paused.
        float maxPause = 0.4f;

        while (patientObjectSpawnPause)
        {
            maxPause -= Time.deltaTime;
            if (maxPause <= 0f)
            {
                patientObjectSpawnPause = false;
            }
            yield return new WaitForEndOfFrame();
        }
        
        //Release from Hand
        for (int i = 0; i < amount; i++)
        {
            // Objects with a Rigidbody2D are unparented and thrown up and to the left with an
            // impulse of (-5.8, 4); pickable ones are unlocked at once but marked not pickable.
            Rigidbody2D rb = spawnedObjects[i].GetComponent<Rigidbody2D>();
            PickableObject po = spawnedObjects[i].GetComponent<PickableObject>();
            Spine.Unity.SkeletonAnimation skelAnim = spawnedObjects[i].GetComponent<Spine.Unity.SkeletonAnimation>();

            if (skelAnim != null)
            {
                skelAnim.state.SetAnimation(100, "fade-in", false);
            }
            
            if (rb != null)
            {
                spawnedObjects[i].transform.SetParent(null);
                spawnedObjects[i].transform.localScale = Vector3.one;
                rb.isKinematic = false;
                rb.AddForce(new Vector2(-5.8f, 4f), ForceMode2D.Impulse);
            }
            
            if (po != null)
            {
                po.TryToUnlockWithDelay(0,false);
                po.SetPickable(false);
                po.StartCoroutine(po.WaitAndBringToForeground());               
            }
        }
    }

    /// <summary>
    /// Spawns one object at steinMouthTransform with a (-3, 1) impulse, outside the drop queue and
    /// without a block, and clears its queue flag.
    /// </summary>
    public void SpawnObjectStein(string objectName)
    {
        string path = "symptoms/" + objectName;
        GameObject chosenObject = Resources.Load(path, typeof(GameObject)) as GameObject;
        
        GameObject spawnedObject = Instantiate(chosenObject, steinMouthTransform.position, Quaternion.identity);

        Rigidbody2D rb = spawnedObject.GetComponent<Rigidbody2D>();
        StatusManager sm = spawnedObject.GetComponent<StatusManager>();
        Spine.Unity.SkeletonAnimation anim = spawnedObject.GetComponent<Spine.Unity.SkeletonAnimation>();
        
        if (rb != null)
        {
            rb.isKinematic = false;
            rb.AddForce(new Vector2(-3f, 1f), ForceMode2D.Impulse);
        }
        
        if (sm != null)
        {
            sm.isInOvenSpawnQueue = false;
        }

        if (anim != null)
        {
            anim.state.SetAnimation(0,"fade-in", false);
        }
    }
    
    public Transform steinMouthTransform;
    
    /// <summary>
    /// Same as SpawnObjectStein, but it spawns from birdMouthTransform with a (1.5, 1) impulse to
    /// the right.
    /// </summary>
    public void SpawnObjectBird(string objectName)
    {
        string path = "symptoms/" + objectName;
        GameObject chosenObject = Resources.Load(path, typeof(GameObject)) as GameObject;
        
        GameObject spawnedObject = Instantiate(chosenObject, birdMouthTransform.position, Quaternion.identity);

        Rigidbody2D rb = spawnedObject.GetComponent<Rigidbody2D>();
        StatusManager sm = spawnedObject.GetComponent<StatusManager>();
        Spine.Unity.SkeletonAnimation anim = spawnedObject.GetComponent<Spine.Unity.SkeletonAnimation>();
        
        if (rb != null)
        {
            rb.isKinematic = false;
            rb.AddForce(new Vector2(1.5f, 1f), ForceMode2D.Impulse);
        }
        
        if (sm != null)
        {
            sm.isInOvenSpawnQueue = false;
        }

        if (anim != null)
        {
            anim.state.SetAnimation(0,"fade-in", false);
        }
    }
    
    public Transform birdMouthTransform;
    
    /// <summary>
    /// True while DropQueue runs; SpawnObjects starts a new DropQueue only when this is false, so
    /// calls made during a drop just append to the queue.
    /// </summary>
    bool dropQueueActive;
    /// <summary>
    /// First-in, first-out list of oven objects waiting to drop, with index 0 next; destroyed
    /// entries compare equal to null and are removed without a wait.
    /// </summary>
    readonly List<GameObject> objectDropQueue = new List<GameObject>();

    public List<GameObject> SpawnObjects(string objectName, int amount, BlockManager.Block addToBlock, bool randomRotation, 
        Vector3 offsetSpawnPos, bool flipX = false, bool flipY = false)
    {
        MasterAudio.PlaySound("oven-objects-drop");

        List<GameObject> spawnedObjects = new List<GameObject>();
        
        string path = "symptoms/" + objectName;
        GameObject chosenObject = Resources.Load(path, typeof(GameObject)) as GameObject;

        for (int i = 0; i < amount; i++)
        {
            GameObject spawnedObject = Instantiate(chosenObject, ovenTransform.position + offsetSpawnPos, Quaternion.identity);
            // Rotation is about Z only: a random 0 to 360 degrees, or none.
            spawnedObject.transform.rotation = Quaternion.Euler(0, 0, randomRotation ? UnityEngine.Random.Range(0f, 360f) : 0f);

            // Flipping negates the local X or Y scale and forces Z to 1.
            if (flipX)
            {
                spawnedObject.transform.localScale = new Vector3(-spawnedObject.transform.localScale.x, spawnedObject.transform.localScale.y, 1f);
            }
            
            if (flipY)
            {
                spawnedObject.transform.localScale = new Vector3(spawnedObject.transform.localScale.x, -spawnedObject.transform.localScale.y, 1f);
            }
            
            spawnedObjects.Add(spawnedObject);
            objectDropQueue.Add(spawnedObject);

            // Only objects tied to a block get isInOvenSpawnQueue set; DropQueue clears it when
            // the object drops.
            if (addToBlock != null)
            {
                StatusManager sm = spawnedObject.GetComponent<StatusManager>();
                sm.SetBlock(addToBlock);
                sm.isInOvenSpawnQueue = true;
                addToBlock.blockObjects.Add(spawnedObject);
            }
        }

        if (!dropQueueActive)
        {
            StopCoroutine(DropQueue());
            StartCoroutine(DropQueue());
        }

        return spawnedObjects;
    }

    /// <summary>
    /// Each live object waits 0.03 s, gets an impulse with random X in [-0.7, 0.7] and Y of -10,
    /// then waits its size delay; three small objects take about 3 × (0.03 + 0.03) = 0.18 s.
    /// </summary>
    IEnumerator DropQueue()
    {
        dropQueueActive = true;
        while (objectDropQueue.Count > 0)
        {
            if (objectDropQueue[0] != null)
            {
                yield return new WaitForSeconds(0.03f);
                // The object may be destroyed during the wait; continue reruns the loop, and the
                // else branch then removes the null entry.
                if (objectDropQueue[0] == null)
                {
                    continue;
                }
                Rigidbody2D r = objectDropQueue[0].GetComponent<Rigidbody2D>();
                PickableObject po = objectDropQueue[0].GetComponent<PickableObject>();
                StatusManager sm = objectDropQueue[0].GetComponent<StatusManager>();

                if (r != null)
                {
                    r.isKinematic = false;
                    float randomX = UnityEngine.Random.Range(-0.7f, 0.7f);
                    r.AddForce(new Vector2(randomX, -10f), ForceMode2D.Impulse);
                }

                if (po != null)
                {
                    po.StartCoroutine(po.WaitAndBringToForeground());
                    po.TryToUnlockWithDelay(0.2f, false);
                }

                if (sm != null)
                {
                    sm.isInOvenSpawnQueue = false;
                }
                
                objectDropQueue.RemoveAt(0);

                // Objects without a PickableObject are released with no size delay.
                if (po == null)
                {
                    continue;
                }
                
                switch (po.objectSize)
                {
                    case PickableObject.ObjectSize.Small:
                        yield return new WaitForSeconds(delaySmall);
                        break;
                    case PickableObject.ObjectSize.Medium:
                        yield return new WaitForSeconds(delayMedium);
                        break;
                    case PickableObject.ObjectSize.Large:
                        yield return new WaitForSeconds(delayLarge);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                objectDropQueue.RemoveAt(0);
            }
        }
        
        // Cleared before the final frame wait, so a SpawnObjects call during that frame starts a
        // fresh DropQueue.
        dropQueueActive = false;
        yield return new WaitForEndOfFrame();
        if (objectDropQueue.Count == 0)
        {
            objectDropQueue.Clear();
        }
    }

    public void SpawnObjectsByBlockObject(string objectName, int amount, GameObject blockObject, bool randomRotation, Vector3 offsetSpawnPos)
    {
        // Finds the active recipe's block whose blockObjects holds blockObject; with no match Find
        // returns null and the new objects join no block.
        BlockManager.Block block = blockManager.activeRecipe.blocks.Find(b => b.blockObjects.Contains(blockObject));
        
        SpawnObjects(objectName, amount, block, randomRotation, offsetSpawnPos, false, false);
    }

    public void SpawnObjectsVoid(string objectName, int amount, bool randomRotation, Vector3 offsetSpawnPos)
    {
        SpawnObjects(objectName, amount, null, randomRotation, offsetSpawnPos, false, false);
    }

    public void SpawnEdibles(string objectName, int amount, int animAmount, string curingAnim, BlockManager.Block block, bool useLedger)
    {
        StartCoroutine(SpawnEdiblesRoutine(objectName, amount, animAmount, curingAnim, block, useLedger));
    }

    IEnumerator SpawnEdiblesRoutine(string objectName, int amount, int animAmount, string curingAnim, BlockManager.Block block, bool useLedger)
    {
        // Spawns only while patientStatus is "entered" or "ready"; otherwise it logs an error and
        // spawns nothing.
        if (patientManager.patientStatus == "entered" || patientManager.patientStatus == "ready")
        {
            // The int overload of Random.Range excludes the maximum, so the index falls in 0 to
            // amount - 1.
            int curingAnimSpawnIndex = UnityEngine.Random.Range(0, amount);
            // Spawned with a null block so SpawnObjects does not flag them; block assignment
            // happens below.
            List<GameObject> spawnedObjects = SpawnObjects(objectName, amount, null, true, Vector3.zero, false, false);
            
            yield return new WaitForEndOfFrame();

            // curingAnim must be numeric text. For amount 3, animAmount 4 and curingAnim "2", the
            // list holds 1, 3 and 4; each non-curing i reads validInts[i], so no other object gets
            // the curing animation, and animAmount - 1 must cover those indexes.
            List<int> validInts = GetValidInts(animAmount, Int32.Parse(curingAnim));
            
            for (int i = 0; i < spawnedObjects.Count; i++)
            {
                Spine.Unity.SkeletonAnimation anim = spawnedObjects[i].GetComponent<Spine.Unity.SkeletonAnimation>();
                
                if (i == curingAnimSpawnIndex)
                {
                    spawnedObjects[i].GetComponent<StatusManager>().SetBlock(block);
                    anim.state.SetAnimation(0,curingAnim, false);
                    anim.state.AddAnimation(0,"make-visible",false, 0f);
                    block.blockObjects.Add(spawnedObjects[i]);
                }
                else
                {
                    anim.state.SetAnimation(0, validInts[i].ToString(), false);
                    anim.state.AddAnimation(0, "make-visible", false, 0f);

                    // With useLedger only the curing object joins the block; without it every
                    // spawned object does.
                    if (!useLedger)
                    {
                        spawnedObjects[i].GetComponent<StatusManager>().SetBlock(block);
                        block.blockObjects.Add(spawnedObjects[i]);
                    }
                }
            }
        }
        else
        {
            Debug.LogError("ERROR: Tried to spawn EDIBLE OBJECTS while patient was not ready");
        }
    }

    /// <summary>
    /// Builds 1 to animAmount, removes intToExclude (no change if it lies outside that range) and
    /// applies the Shuffle extension to the list.
    /// </summary>
    private List<int> GetValidInts(int animAmount, int intToExclude)
    {
        List<int> intList = new List<int>();
        
        for(int i = 0; i < animAmount; i++)
        {
            intList.Add(i + 1);
        }
        
        intList.Remove(intToExclude);
        intList.Shuffle();
        
        return intList;
    }
}
