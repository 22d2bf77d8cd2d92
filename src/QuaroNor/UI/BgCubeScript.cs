/*
 * Moves this object along its own negative z each frame at GameManager.bgCubeSpeed times a
 * per-object random factor between 1.5 and 2.5, chosen in Start.
 */
using UnityEngine;

namespace QuaroNor.UI
{
    public class BgCubeScript : MonoBehaviour
    {
        float deltaSpeed;

        void Start()
        {
            deltaSpeed = Random.Range(1.5f, 2.5f);
        }

        void Update()
        {
            if (gameObject.activeSelf)
            {
                transform.Translate(-Vector3.forward * GameManager.bgCubeSpeed * deltaSpeed * Time.deltaTime);
            }
        }
    }
}
