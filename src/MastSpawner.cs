/*
 * Builds the mast above the pirate as it climbs by spawning random mast prefabs on top of the last
 * one and parenting them to the falling ship. Each frame it compares the pirate's height with the
 * last mast and adds one when it is close enough. Most new masts also switch on a random set of
 * their hidden coin packs.
 */
using UnityEngine;

public class MastSpawner : MonoBehaviour
{
    public GameObject[] mastPrefabs;
    public Transform pirate;
    public Transform lastMast;
    public Transform ship;

    GameObject lastCoinPack;

    GameController gameController;

    float mastDist;

    void Start()
    {
        // GameController is taken from this same GameObject, so both components must share it.
        gameController = GetComponent<GameController>();
    }

    void Update()
    {
        if (gameController.start)
        {
            // Outside play the threshold is 30, which stacks masts well above the idle pirate;
            // during play a new one is added only within 3 units.
            mastDist = 3;
        }
        else
        {
            mastDist = 30;
        }

        if (Vector2.Distance(new Vector2(0, pirate.position.y), new Vector2(0, lastMast.position.y)) <= mastDist)
        {
            // Child 0 of a mast marks its top, where the next mast starts; parenting to the ship
            // makes it fall with the ship.
            GameObject go = Instantiate(mastPrefabs[Random.Range(0, mastPrefabs.Length)], new Vector2(0, lastMast.GetChild(0).position.y), Quaternion.identity);
            go.transform.parent = ship;
            lastMast = go.transform;

            // Prefabs whose names start with "Mast1" never get coins.
            if (!lastMast.name.StartsWith("Mast1"))
            {
                // The upper bound is exclusive, so a mast with 4 packs enables 0 to 3, and one
                // with a single pack enables none.
                int count = Random.Range(0, lastMast.GetChild(1).childCount);

                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        int index = Random.Range(0, lastMast.GetChild(1).childCount);
                        if (lastCoinPack != null)
                        {
                            // The re-roll only avoids the pack picked just before, so a pack can
                            // come up twice in non-adjacent picks. A positive count needs at least
                            // two packs, so another choice always exists.
                            while (lastMast.GetChild(1).GetChild(index).gameObject == lastCoinPack)
                            {
                                index = Random.Range(0, lastMast.GetChild(1).childCount);
                            }

                            lastCoinPack = lastMast.GetChild(1).GetChild(index).gameObject;
                            lastCoinPack.SetActive(true);
                        }
                        else
                        {
                            lastCoinPack = lastMast.GetChild(1).GetChild(index).gameObject;
                            lastCoinPack.SetActive(true);
                        }
                    }
                }
            }
        }
    }
}
