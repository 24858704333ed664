/*
 * Holds one lane's settings and drives its Animator and dot images. Awake caches the Animator.
 * Init must run before SetupLine, because it creates the LineAttr and collects the dot Images that
 * SetLineColor recolors. PlayLineAnim starts the animation, and SlowLineAnimSpeed lowers its speed
 * step by step until it stops.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace a013_dropcard {
	public class LineView : GameViewBase {
		private LineAttr _attr;
		
		[SerializeField] private Transform dotsParent;

		private Animator anim;
        private Image[] dotsArray;

        public LineAttr attr { get { return _attr; } }

		private void Awake() {
            if (GetComponent<Animator>() != null) {
                anim = GetComponent<Animator>();
            } else {
                Debug.LogError("Cannot Find Animator in " + gameObject.name + " !");
            }
        }
		
		private void Start() {
			
		}
		
		private void Update() {
			
		}

		public void Init() {
			// Only direct children of dotsParent are collected; each child needs an Image
			// component.
			int count = dotsParent.childCount;
			dotsArray = new Image[count];
			for (int i = 0; i < count; i++) {
				dotsArray[i] = dotsParent.GetChild(i).GetComponent<Image>();
			}
			_attr = new LineAttr();			
		}
		
		public void SetupLine(int _id, float _speed, LineDirection _dir, float _minInterval, float _maxInterval) {
			_attr.lineID = _id;
			_attr.speed = _speed;
			_attr.direction = _dir;
			_attr.minInterval = _minInterval;
			_attr.maxInterval = _maxInterval;
		}

		public float GetNextSpawnTime() {
			// Float Random.Range, so the result can fall anywhere from minInterval to maxInterval,
			// both ends included.
			return Random.Range(_attr.minInterval, _attr.maxInterval);
		}

		public void PlayLineAnim() {
			anim.enabled = true;
			// Only the up and down directions set a trigger; any other direction just re-enables
			// the Animator and sets its speed.
			if (attr.direction == LineDirection.down) {
				anim.SetTrigger("down");
			} else if (attr.direction == LineDirection.up) {
				anim.SetTrigger("up");
			}
			anim.speed = attr.speed;
		}

		public void StopLineAnim() {
			anim.enabled = false;
		}

		public void SlowLineAnimSpeed(float ratioAmount) {
			if (anim.speed > 0f) {
				// Each step removes a fixed share of the base speed, not of the current speed.
				// With speed 2 and ratio 0.25, each step removes 0.5: 2 → 1.5 → 1 → 0.5 → 0. A
				// step that would go to zero or below clamps to 0, and later calls do nothing.
				float amount = attr.speed * ratioAmount;
				if (anim.speed - amount <= 0f) {
					anim.speed = 0f;
				} else {
					anim.speed -= amount;
				}
			}
		}

        public void SetLineColor(Color32 _color) {
            for (int i = 0; i < dotsArray.Length; i++) {
                dotsArray[i].color = _color;
            }
        }
	}
}
