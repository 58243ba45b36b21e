/*
 * Switches a character between animation and physics by toggling the Animator and the child
 * rigidbodies. Init collects them and records the "Head" bone, and the activate and deactivate
 * methods call Init themselves if Start has not run yet.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class RagdollController : MonoBehaviour
{
    private Collider[] thirdPersonColliders;
    private List<Rigidbody> ragdollRbs;
    private Animator thirdPersonAnim;
    [HideInInspector]
    public Transform head;

    void Start()
    {
        Init();
    }

    void Init()
    {
        thirdPersonAnim = GetComponent<Animator>();
        ragdollRbs = GetComponentsInChildren<Rigidbody>().ToList();
        foreach (Rigidbody rb in ragdollRbs)
        {
            // If several bodies carry the tag, the last one found becomes head.
            if (rb.transform.CompareTag("Head"))
            {
                head = rb.transform;
        }
        }
        foreach (Rigidbody rb in ragdollRbs)
        {
            // The return right after Remove avoids changing the list while the loop is still
            // enumerating it.
            if (rb.transform == transform.root)
            {
                ragdollRbs.Remove(rb);
                return;
            }
        }
    }

    public void ActivateRagdoll()
    {
        if (ragdollRbs == null)
            Init();
        foreach (Rigidbody rb in ragdollRbs)
        {
            rb.isKinematic = false;
            rb.useGravity = true;
        }
        // The Animator is turned off so it does not overwrite the bone poses that physics now
        // drives.
        thirdPersonAnim.enabled = false;
    }

    public void DeactivateRagdoll()
    {
        if (ragdollRbs == null)
            Init();
        foreach (Rigidbody rb in ragdollRbs)
        {
            rb.isKinematic = true;
            rb.useGravity = false;
        }

        thirdPersonAnim.enabled = true;
    }
}
