/*
 * Declares an empty component. It adds only its type to a GameObject.
 */
using UnityEngine;
using Destructible2D;

public class UnclickableCollider : MonoBehaviour {

}
