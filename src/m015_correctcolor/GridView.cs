/*
 * Holds a grid cell's serialized grid id and row id and, once script code assigns it, the bulb
 * view the cell hosts; Start, Update and SetupGrid have empty bodies.
 */
using UnityEngine;

namespace m015_correctcolor
{
    public class GridView : GameViewBase
    {
        [SerializeField] private int _gridId;
        public int gridId
        {
            get { return _gridId; }
        }

        [SerializeField] int _belongingRowId;
        public int belongingRowId
        {
            get { return _belongingRowId; }
        }

        [Header("Setup by script")]
        public BulbView bulbView;

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        void SetupGrid()
        {

        }
    }
}
