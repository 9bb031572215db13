/*
 * Unity component whose two handlers only log splash ad load and close events, ignoring the
 * message string.
 */
using UnityEngine;
namespace ElreRel
{
    public class SDKMessageReciver :MonoBehaviour
    {
        public void OnSlashAdLoad(string message)
        {
            Debug.Log("OnSlashAdLoad");
        }

        public void OnSlashAdClose(string message)
        {
            Debug.Log("OnSlashAdClose");
        }
    }
}
