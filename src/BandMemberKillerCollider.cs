/*
 * Kills a band member that touches this object, either through a trigger or through a physical
 * collision, but only while active is set. The member is told this object's position so its mesh
 * is thrown away from it.
 */
using UnityEngine;

public class BandMemberKillerCollider : MonoBehaviour
{

    public bool active;

     private void OnTriggerEnter(Collider other)
     {
         if (active)
         {
             BandMemberManager bmm = other.gameObject.GetComponent<BandMemberManager>();
             if (bmm != null) {
                 bmm.kill(transform.position);
             }
         }
     }

    private void OnCollisionEnter(Collision other) {
         if (active)
         {
             BandMemberManager bmm = other.gameObject.GetComponent<BandMemberManager>();
             if (bmm != null) {
                 bmm.kill(transform.position);
             }
         }
     }




}
