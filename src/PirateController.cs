/*
 * Drives the player's pirate after GameController enables it: each tap away from UI jumps it to
 * the mirrored side of the mast. Touching an Obstacle ends the round through
 * GameController.Instance.Die, and touching a Coin collects it through UpdateCoin.
 */
using UnityEngine;

public class PirateController : MonoBehaviour
{
    Rigidbody2D rb;
    SpriteRenderer sRenderer;
    BoxCollider2D bCollider2D;

    public AudioClip side;
    public AudioClip die;
    AudioSource aSource;

    bool dead;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        sRenderer = GetComponent<SpriteRenderer>();
        bCollider2D = GetComponent<BoxCollider2D>();
        aSource = GetComponent<AudioSource>();
    }

    void Update()
    {
        if (!dead)
        {
            // Taps over UI elements are ignored, so pressing buttons does not also move the
            // pirate.
            if (Input.GetMouseButtonDown(0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                // The pirate's side before the jump sets the sprite flip, and the collider offset
                // is negated on every jump so the hitbox follows the flipped sprite.
                if (transform.position.x >= 0)
                {
                    sRenderer.flipX = false;
                    bCollider2D.offset = new Vector2(-bCollider2D.offset.x, bCollider2D.offset.y);
                }
                else
                {
                    sRenderer.flipX = true;
                    bCollider2D.offset = new Vector2(-bCollider2D.offset.x, bCollider2D.offset.y);
                }

                aSource.PlayOneShot(side);

                // Only x is negated, so the pirate swaps sides at the same height.
                transform.position = new Vector2(-transform.position.x, transform.position.y);
            }
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.tag == "Obstacle")
        {
            if (!dead)
            {
                // dead blocks any further Die call and all later taps.
                dead = true;
                // Removing the collider lets the pirate fall through the mast under the stronger
                // gravity set below.
                Destroy(GetComponent<BoxCollider2D>());
                GetComponent<Animator>().enabled = false;

                GameController.Instance.Die();

                rb.bodyType = RigidbodyType2D.Dynamic;
                rb.gravityScale = 3;

                aSource.PlayOneShot(die);
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Coin")
        {
            Destroy(collision.gameObject);
            GameController.Instance.UpdateCoin();
        }
    }
}
