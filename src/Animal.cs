using UnityEngine;

/// <summary>
/// A pet that follows its target, stopping a little way from it.
/// </summary>
public class Animal : MonoBehaviour
{
    [SerializeField] float speed = 1.5f;
    [SerializeField] float stopDistance = 0.3f;

    Transform target;

    public void SetTarget(Transform target)
    {
        this.target = target;
    }

    private void Update()
    {
        if (!target || Vector3.Distance(transform.position, target.position) <= stopDistance)
            return;

        transform.position = Vector3.MoveTowards(transform.position, target.position, speed * Time.deltaTime);
    }
}
