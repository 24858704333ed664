using UnityEngine;

namespace m015_correctcolor
{
  public class RowView : GameViewBase
  {
        /// <summary>
        /// Set by the caller through SetRowId.
        /// </summary>
        private int rowId;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void SetRowId(int id)
        {
            rowId = id;
        }
    }
}
