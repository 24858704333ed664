/*
 * Exposes a serialized row parent transform, a row prefab and a list of rows; Init and the Start
 * and Update hooks have empty bodies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace m015_correctcolor
{
  public class RowViewPresenter : GameViewPresenterBase
  {
        [SerializeField] Transform _rowParent;
        public Transform rowParent
        {
            get { return _rowParent; }
        }

        [SerializeField] RowView rowPrefab;
        public List<RowView> rowList;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void Init()
        {

        }
    }
}
