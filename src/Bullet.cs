/*
 * Moves a projectile forward each frame, removes it after a time limit, and damages the player on
 * contact.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
    public float speed = 0.7f;
    public float BulletDamage = 10;
    float BulletDuration = 0;
    public float BulletTimer = 3;

    private void Update()
    {
        BulletDuration += Time.deltaTime;
        if(BulletDuration>BulletTimer)
        {
            Destroy(gameObject);
        }
        // Moves speed units along local forward per frame, not per second.
        transform.Translate(Vector3.forward * speed);
    }

    private void OnCollisionEnter(Collision col)
    {
        if(col.gameObject.tag.Equals("Player"))
        {
            Player p = col.gameObject.GetComponent<Player>();
            p.TakeDamage(BulletDamage);
        }
        // The bullet is destroyed on any collision, whether it hit the player or not.
        Destroy(gameObject);
    }
}
