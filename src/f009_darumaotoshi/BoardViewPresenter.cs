/*
 * Creates boards from a prefab, colors them from BoardColorDataClass, and tracks every created
 * board in totalBoardList until ClearAllBoards runs. Each new board starts under boardParent at
 * createPos and reports back through onBoardInactive. The presenter then moves it under
 * usedBoardParent, raises onAfterBombFinish if it is a bomb, and then raises onAfterBoardDestroy
 * with its boardId. Init must run before CreateBoard, because Init builds the list, the events and
 * the palettes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace f009_darumaotoshi
{
    public class BoardViewPresenter : GameViewPresenterBase
    {
        [SerializeField]
        private BoardView boardPrefab;
        [SerializeField]
        private Transform _boardParent;
        [SerializeField]
        private Transform usedBoardParent;

        public Transform boardParent
        {
            get { return _boardParent; }
        }

        // Color
        private Color32[] _boardColors;
        private Color32[] _rhombusColors;
        private Color32 _bombBoardColor;
        private Color32 _bombRhombusColor;
        private Color32 _bombOutterRhombusColor;
        private Color32 _wrongBoardColor;
        private Color32 _wrongRhombusColor;

        // List
        private List<BoardView> _totalBoardList;
        private Vector3 _createPos;

        // Event
        public OnAfterBombFinishEvent onAfterBombFinish;
        public OnAfterBoardDestroyEvent onAfterBoardDestroy;

        public List<BoardView> totalBoardList
        {
            get { return _totalBoardList; }
        }

        public Vector3 createPos
        {
            get { return _createPos; }
        }

        public void Init(BoardColorDataClass data)
        {
            base.Init();

            // Every board is placed at this anchored position when it is created, and outside code
            // reads the position through createPos.
            _createPos = new Vector3(0, 3000, 0);

            // Setup Event
            _totalBoardList = new List<BoardView>();
            onAfterBombFinish = new OnAfterBombFinishEvent();
            onAfterBoardDestroy = new OnAfterBoardDestroyEvent();
            
            _boardColors = data.boardColors;
            _rhombusColors = data.rhombusColors;
            _bombBoardColor = data.bombBoardColor;
            _bombRhombusColor = data.bombRhombusColor;
            _bombOutterRhombusColor = data.bombOutterRhombusColor;
            _wrongBoardColor = data.wrongBoardColor;
            _wrongRhombusColor = data.wrongRhombusColor;
        }

        private void OnDestroy()
        {
            if(onAfterBombFinish != null)
            {
                onAfterBombFinish.RemoveAllListeners();
            }

            if(onAfterBoardDestroy != null)
            {
                onAfterBoardDestroy.RemoveAllListeners();
            }
        }

        public void CreateBoard(BoardAttr attr)
        {
            BoardView newBoard = Instantiate(boardPrefab, _boardParent);
            
            newBoard.Init();

            // ---Daruto Board---
            if(attr.isBomb == false)
            {
                // The board color comes from boardColors at boardColorId, the outer rhombus from
                // rhombusColors at rhombusColorId, and the inner rhombus from boardColors at
                // rhombusColorId. For example, boardColorId 0 and rhombusColorId 2 give
                // boardColors[0], rhombusColors[2] and boardColors[2], so rhombusColorId must be a
                // valid index in both arrays.
                newBoard.SetupBoard(attr, _boardColors[attr.boardColorId], _rhombusColors[attr.rhombusColorId], _boardColors[attr.rhombusColorId]);
                
                // Wrong Color
                newBoard.SetupWrongColor(_wrongBoardColor, _wrongRhombusColor);
            }
            // ---Bomb Board---
            else
            {
                newBoard.SetupBoard(attr, _bombBoardColor, _bombOutterRhombusColor, _bombRhombusColor);
            }

            // Clearing first leaves SetUsedBoard as the only runtime listener.
            newBoard.onBoardInactive.RemoveAllListeners();
            newBoard.onBoardInactive.AddListener(SetUsedBoard);
            

            // Boards stay in this list after they deactivate; only ClearAllBoards removes them.
            _totalBoardList.Add(newBoard);
            newBoard.gameObject.GetComponent<RectTransform>().anchoredPosition3D = _createPos;
            newBoard.gameObject.SetActive(true);
        }

        private void SetUsedBoard(BoardView view)
        {
            // Moving the spent board under usedBoardParent takes it out of boardParent without
            // destroying it.
            view.transform.SetParent(usedBoardParent);

            // For Bomb Board
            if(view.attr.isBomb == true)
            {
                if(onAfterBombFinish != null)
                {
                    onAfterBombFinish.Invoke();
                }
            }

            if(onAfterBoardDestroy != null)
            {
                onAfterBoardDestroy.Invoke(view.attr.boardId);
            }
        }

        public void ClearAllBoards()
        {
            // Walking from the end keeps RemoveAt from shifting the entries not yet visited.
            // Destroy itself takes effect at the end of the frame.
            for(int i = _totalBoardList.Count - 1; i >= 0; i -- )
            {
                BoardView board = _totalBoardList[i];
                _totalBoardList.RemoveAt(i);
                Destroy(board.gameObject);
            }
        }
    }
}
