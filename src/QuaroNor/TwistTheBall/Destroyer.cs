/*
 * Trigger volume that hides what leaves it. An exiting object named "bgCube" is hidden. An object
 * named "Cube0" that exits behind the destroyer on the z axis has its parent hidden. The catch
 * absorbs the exception when such a cube has no parent.
 */
using UnityEngine;

namespace QuaroNor.TwistTheBall
{
	public class Destroyer : MonoBehaviour
	{
		private void OnTriggerExit(Collider other)
		{
			if (other.gameObject.name.Equals("bgCube"))
			{
				other.gameObject.SetActive(false);
			} else if (transform.position.z > other.transform.position.z)
			{
				try
				{
					if (other.gameObject.name.Equals("Cube0"))
					{
						other.transform.parent.gameObject.SetActive(false);
					}
				}
				catch
				{
					//if nothing is there, just ignore this exception
				}
			}
		}
	}
}
