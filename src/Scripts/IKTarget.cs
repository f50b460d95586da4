/*
 * When the object named wantedAnchor enters this trigger, disables its own collider so later
 * contacts stop reporting, and passes the anchor name to the IKManager on "system".
 */
using UnityEngine;

public class IKTarget : MonoBehaviour 
{
   public string wantedAnchor;
   private Collider2D coll2D;

   private IKManager ikManager;

   void Start () 
   {
      coll2D = GetComponent<Collider2D>();
      ikManager = GameObject.Find ("system").GetComponent<IKManager> ();
   }

   void OnTriggerEnter2D (Collider2D coll) 
   {
      if (coll.gameObject.name == wantedAnchor) 
      {
         coll2D.enabled = false;
         ikManager.AnchorReachedTarget (wantedAnchor);
      }
   }   
}
