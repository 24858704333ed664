using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace e012_otherhalf
{
	public class RandomMove : MonoBehaviour
	{
		[SerializeField] private Vector2 min;
		[SerializeField] private Vector2 max;

		// Start is called before the first frame update
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}

		public void Move()
		{
			// X and y are picked at random between min and max; z is set to zero.
			transform.localPosition = new Vector3(Random.Range(min.x, max.x), Random.Range(min.y, max.y), 0);
		}
	}
}
