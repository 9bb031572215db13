/*
 * Sets up one level marker in a chapter's progress row from three flags. Boss levels show an icon
 * whose sprite marks them complete or not, and other levels hide the icon. One marker prefab is
 * then instantiated as a child: the current marker, otherwise green if finished or gray if not,
 * long for boss levels and short for the rest.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelItemUIController : MonoBehaviour
{
    [SerializeField]
    GameObject GrayLong;
    [SerializeField]
    GameObject GrayShort;
    [SerializeField]
    GameObject GreenLong;
    [SerializeField]
    GameObject GreenShort;
    [SerializeField]
    GameObject Current;
    [SerializeField]
    Image BossIcon;
    [SerializeField]
    Sprite Complete;
    [SerializeField]
    Sprite Boss;

    public void Init(bool finished, bool current, bool isBossLevel)
    {
        if(isBossLevel)
        {
            if(finished)
            {
                BossIcon.sprite = Complete;
            }
            else
            {
                BossIcon.sprite = Boss;
            }
        }
        else
        {
            BossIcon.gameObject.SetActive(false);
        }
        

        // The current flag wins over finished, so a current level never gets a green or gray
        // marker.
        if (current)
        {
            Instantiate(Current, transform);
        }
        else
        {
            if(finished)
            {
                if (isBossLevel)
                {
                    Instantiate(GreenLong, transform);
                }
                else
                {
                    Instantiate(GreenShort, transform);
                }             
            }
            else
            {
                if (isBossLevel)
                {
                    Instantiate(GrayLong, transform);
                }
                else
                {
                    Instantiate(GrayShort, transform);
                }             
            }
        }
    }
}
