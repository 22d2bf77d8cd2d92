/*
 * Fills the background with small, thin cubes placed ahead of the player's z position, reusing
 * inactive cubes from a pool. A coroutine started in Start spawns without yielding until more than
 * ten cubes are active, so it tops the count up to eleven and then checks once a second. onRestart
 * deactivates every cube, so the next check refills the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace QuaroNor.UI
{
    public class GalaxyBackGround2 : MonoBehaviour
    {

        List<GameObject> listCube = new List<GameObject>();
        public static GalaxyBackGround2 instance;
        [SerializeField]
        GameObject platformPrefab;
        [SerializeField]
        GameObject PlayerParent;
        public Transform cubeGroup;
        private void Start()
        {
            instance = this;
            
           StartCoroutine( CoroutSpawnCube());
        }
        private Vector3 vector3Temp = Vector3.zero;
        IEnumerator CoroutSpawnCube() { 
            WaitForSeconds delay = new WaitForSeconds(1);
            while (true) { 
                while (listCube.FindAll(o => o.activeInHierarchy == true).Count > 10)
                {
                    yield return delay;
                }
                SpawnCube();


            }
        
        }

        public Transform SpawnCube()
        {
            Transform cube = GetPooledCube();
           
            float x = Random.Range(-10f, 10f);
            float y = Random.Range(-10f, 10f);
            // A point in the central 10x10 square is moved 5 outwards on both axes so cubes do
            // not spawn in the middle of the view.
            if (x >= -5 && x <= 5 && y >= -5 && y <= 5)
            {
                // Example: (2, -3) becomes (7, -8); a coordinate of exactly 0 is pushed to the
                // positive side.
                y += y < 0 ? -5 : 5;
                x += x < 0 ? -5 : 5;
            }
            vector3Temp.x = x;
            vector3Temp.y = y;
            // Depth is 30 to 79 units ahead of the player, because the int overload of
            // Random.Range excludes its maximum.
            vector3Temp.z = PlayerParent.transform.position.z + Random.Range(30, 80);
            cube.position = vector3Temp;
            return cube;

        }

     

        public void onRestart() {
            for (int i = 0; i < listCube.Count; i++)
            {
                listCube[i].SetActive(false);
            }
        
        }

        Transform GetPooledCube()
        {
            // The first inactive cube is reused, and it keeps the scale it got when it was
            // created.
            GameObject cube = listCube.Find(o => !o.activeInHierarchy);
            if ( cube == null)
            {
                
                GameObject newCube = GameObject.Instantiate(platformPrefab);
                newCube.name = "bgCube";
                // A new cube keeps its world position under cubeGroup and gets a thin random
                // scale: 0.03 to 0.08 on x and y, 0.2 to 0.6 on z.
                newCube.transform.SetParent(cubeGroup,true);
                listCube.Add(newCube);

                vector3Temp.x = Random.Range(0.03f, 0.08f);
                vector3Temp.y = Random.Range(0.03f, 0.08f);
                vector3Temp.z = Random.Range(0.2f, 0.6f);

                newCube.transform.localScale = vector3Temp;
                cube = newCube;
            }
            cube.SetActive(true);
            return cube.transform;
        }
    }

}
