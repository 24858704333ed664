/*
 * Holds one level's settings and generates each question's puzzle. LoadLevelSettingData parses the
 * level table, and QuestionSetup places randomly chosen block groups on a square grid, recording
 * each placement as a hint and counting pieces per type in totemCount. The expected order is
 * InitGameData, then BasicSetup for the level, then QuestionSetup for each question.
 * CalUnitSpaceAndSize must come before CalUnfilledPanelSize, which divides by the unit block size.
 * layout marks occupied cells for the placement search, while hint and blockDragViewsInMap feed
 * GetModelAns and GetPlayerAns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace v001_pairing
{
    public class GameDataModel : GameDataModelBase<GameDataModel>
    {
        private int _totalQuestion;
        public int mapLength;
        public int difficultyVariation;
        /// <summary>
        /// availableGrid caps the cells all placed groups may cover together. objectPool caps the
        /// number of distinct types and the rounds of the first fill pass. maxNumPerObject caps the
        /// pieces per type. excessObjects adds pieces beyond those on the layout.
        /// </summary>
        public int availableGrid;
        public int excessObjects;
        public int objectPool;
        public int maxNumPerObject;
        public int stepLimit;
        public int maxObjectSize;
        private float _questionTime;
        private int _maxScore;
        private int _oneStarScore;
        private int _twoStarScore;
        private int _threeStarScore;
        private int _baseScore;
        private int _timeGapBonus;
        private float _minTime;
        private float _maxTime;
        private float _timeGap;
        public float noTipsBonusCutoff;
        public int noTipsBonus;
        public Color[] hintColor;
        public BlocksColor[] blocksColor;
        /// <summary>
        /// availableGenblockGroup is the full set of shapes for the level's maxObjectSize;
        /// remainAvailableGenBlockGroup starts as a copy and shrinks as the second fill pass
        /// rejects shapes.
        /// </summary>
        public BlockGroupGenData[] availableGenblockGroup;
        public List<BlockGroupGenData> remainAvailableGenBlockGroup;
        public int countGridsNum;
        /// <summary>
        /// Indexed [x, y] with side mapLength; 0 means free and 1 means covered by a placed group.
        /// </summary>
        public int[,] layout;
        public int[,] layoutPlayerAns;
        public int playerAnsBlockCount = 0;
        /// <summary>
        /// One entry per placed group with its type and grid origin; shuffled at the end of
        /// QuestionSetup and read at currentHintIndex.
        /// </summary>
        public List<BlockGroupHint> hint;
        public int currentHintIndex;
        private int[] limitedGridSize = { 9, 20, 30, 42, 56, 72, 93, 114, 135, 160, 175 };
        private int[] maxBlocksNum = { 3, 5, 7, 10, 16, 22, 28, 34, 40, 48, 52 };
        /// <summary>
        /// Fewer remaining cells than this makes GetAvailableGenBlockGroup return null at once.
        /// </summary>
        const int leastBlockGridNum = 3;
        string[] hintColorCode = { "#D455A5", "#968690", "#7FD66B", "#FCD00D", "#43C9FA", "#FF9736", "#826FE3", "#E04848" };
        BlocksColorCode[] blocksColorCode = {
                                             //橘&黃
                                             new BlocksColorCode(){colorSetA ="#ee653a",colorSetB = "#fee69e"},
                                             //藍&綠
                                             new BlocksColorCode(){colorSetA ="#3ac0c0",colorSetB = "#ddfcda"},
                                             //黃綠&黃
                                             new BlocksColorCode(){colorSetA ="#aed246",colorSetB = "#eafc9a"},
                                             //橙&黃
                                             new BlocksColorCode(){colorSetA ="#fbb94e",colorSetB = "#fff38f"},
                                             //紅&粉紅
                                             new BlocksColorCode(){colorSetA ="#db5757",colorSetB = "#fde5e6"},
                                             //粉黃&米色
                                             new BlocksColorCode(){colorSetA ="#fffbe3",colorSetB = "#e5d898"}
                                            };

        /// <summary>
        /// Maps a type id to its piece count, covering placed groups plus excess pieces.
        /// </summary>
        public Dictionary<int, int> totemCount;
        public List<BlockQuestion> blockQuestions;
        public int unitBlockSpace;
        public int unitBlockSize;
        public float unfilledPanelBlockSpace;
        public float unfilledPanelBlockSize;
        public List<BlockDragView> blockDragViewsInMap;
        public GameInputRecord lastInputRecord;

        [Header("Drag Ref To Here")]
        [SerializeField]
        private Sprite _hudIcon;

        public int totalQuestion { get { return _totalQuestion; } }
        public float questionTime { get { return _questionTime; } }
        public int maxScore { get { return _maxScore; } }
        public int oneStarScore { get { return _oneStarScore; } }
        public int twoStarScore { get { return _twoStarScore; } }
        public int threeStarScore { get { return _threeStarScore; } }
        public int baseScore { get { return _baseScore; } }
        public int timeGapBonus { get { return _timeGapBonus; } }
        public float minTime { get { return _minTime; } }
        public float maxTime { get { return _maxTime; } }
        public float timeGap { get { return _timeGap; } }
        public Sprite hudIcon { get { return _hudIcon; } }

        public TrainingGameEndData trainingEndData;

        /// <summary>
        /// Init all setting dat
        /// </summary>
        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();
        }

        /// <summary>
        /// Level data must be loaded first, because SetTargetScore reads twoStarScore.
        /// </summary>
        public void BasicSetup(int serverLevel)
        {
            LoadLevelSettingData(serverLevel);
            SetTargetScore();
        }

        /// <summary>
        /// Returns the current progress cast to TrainingProgress, or null when there is none; the
        /// cast throws if the stored object is another type.
        /// </summary>
        public TrainingProgress GetTrainingProgress()
        {
            if (currentTrainingProgress != null)
            {
                return (TrainingProgress)currentTrainingProgress;
            }
            return null;
        }

        private void InitGameVar()
        {
            currentScore = 0;
            targetScore = 0;
            currentQuestion = 0;
            correctQuestion = 0;
            combo = 0;
            highestCombo = 0;
            // Each hex code becomes a Color, and a code that fails to parse falls back to white,
            // so the color arrays always match the code tables in length.
            hintColor = new Color[hintColorCode.Length];
            Color color;
            for (int i = 0; i < hintColorCode.Length; i++)
            {
                if (ColorUtility.TryParseHtmlString(hintColorCode[i], out color))
                {
                    hintColor[i] = color;
                }
                else
                {
                    hintColor[i] = Color.white;
                }
            }

            // One BlocksColor per code pair, parsing each half separately with the same white
            // fallback.
            blocksColor = new BlocksColor[blocksColorCode.Length];
            for (int i = 0; i < blocksColor.Length; i++)
            {
                blocksColor[i] = new BlocksColor();
                if (ColorUtility.TryParseHtmlString(blocksColorCode[i].colorSetA, out color))
                {
                    blocksColor[i].colorSetA = color;
                }
                else
                {
                    blocksColor[i].colorSetA = Color.white;
                }
                if (ColorUtility.TryParseHtmlString(blocksColorCode[i].colorSetB, out color))
                {
                    blocksColor[i].colorSetB = color;
                }
                else
                {
                    blocksColor[i].colorSetB = Color.white;
                }
            }
        }

        /// <summary>
        /// Builds two statistic records: the first is larger-is-better, the second
        /// smaller-is-better.
        /// </summary>
        private void InitRecordStatistics()
        {
            stats = new List<GameStatisticRecord>();
            GameStatisticRecord stat = new GameStatisticRecord();
            stat.type = "答對題數";
            stat.unit = "題";
            stat.isLargerBetter = true;
            stats.Add(stat);

            stat = new GameStatisticRecord();
            stat.type = "總遊玩時間";
            stat.unit = "秒";
            stat.isLargerBetter = false;
            stats.Add(stat);
        }

        /// <summary>
        /// Load  Level Setting
        /// </summary>
        private void LoadLevelSettingData(int serverLevel)
        {
            // Each value is read from levelSetting, keyed first by the level number as a string
            // and then by field name; a missing key or an unparsable value throws. Float fields
            // use the invariant culture, so a decimal point parses the same under any device
            // locale.
            currentLevel = serverLevel;
            mapLength = int.Parse(levelSetting[serverLevel.ToString()]["MapLength"]);
            // Example: a MapLength of 6 gives a difficultyVariation of 2.
            difficultyVariation = mapLength - 4;
            availableGrid = int.Parse(levelSetting[serverLevel.ToString()]["AvailableGrid"]);
            excessObjects = int.Parse(levelSetting[serverLevel.ToString()]["ExcessObject"]);
            objectPool = int.Parse(levelSetting[serverLevel.ToString()]["ObjectPool"]);
            maxNumPerObject = int.Parse(levelSetting[serverLevel.ToString()]["MaxObjectNum"]);
            stepLimit = 0;
            maxObjectSize = int.Parse(levelSetting[serverLevel.ToString()]["MaxObjectSize"]);
            _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
            // Star thresholds are fractions of maxScore, floored. With MaxScore 1000 and LevelUp
            // 0.65 the two-star score is 650. _maxScore must already be set, since the maxScore
            // property reads it.
            _oneStarScore = Mathf.FloorToInt(float.Parse( levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
            _twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
            _threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);
            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);
            _timeGapBonus = int.Parse(levelSetting[serverLevel.ToString()]["TimeGapBonus"]);
            _minTime = float.Parse(levelSetting[serverLevel.ToString()]["MinTime"], CultureInfo.InvariantCulture);
            _maxTime = float.Parse(levelSetting[serverLevel.ToString()]["MaxTime"], CultureInfo.InvariantCulture);
            _timeGap = float.Parse(levelSetting[serverLevel.ToString()]["TimeGap"], CultureInfo.InvariantCulture);
            noTipsBonus = int.Parse(levelSetting[serverLevel.ToString()]["NoTipsBonus"]);
            noTipsBonusCutoff = float.Parse(levelSetting[serverLevel.ToString()]["NoTipsBonusCutoff"], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds a fresh question. It resets the state, then runs a first pass over up to
        /// objectPool distinct shapes and a second pass of up to 100 more placements that may
        /// repeat shapes. Last it adds the excess pieces and shuffles the hints.
        /// </summary>
        public void QuestionSetup()
        {
            availableGenblockGroup = BlockGroupGenList.GetBlockGroupGenData(maxObjectSize);
            remainAvailableGenBlockGroup = new List<BlockGroupGenData>(availableGenblockGroup);
            lastInputRecord = null;

            countGridsNum = 0;
            blockDragViewsInMap = new List<BlockDragView>();
            // New int arrays start at 0, so every layout cell begins free; player answers are set
            // to -1 in every cell.
            layout = new int[mapLength, mapLength];
            layoutPlayerAns = new int[mapLength, mapLength];
            for (int i = 0; i < mapLength; i++)
            {
                for (int j = 0; j < mapLength; j++)
                {
                    layoutPlayerAns[i, j] = -1;
                }
            }
            hint = new List<BlockGroupHint>();
            totemCount = new Dictionary<int, int>();
            currentHintIndex = 0;
            // Working copy for the first pass. GetAvailableGenBlockGroup removes rejected shapes
            // from it and the loop removes each picked one, so no shape is picked twice in this
            // pass.
            List<BlockGroupGenData> blockGroupGenData = new List<BlockGroupGenData>(availableGenblockGroup);
            for (int i = 0; i < objectPool; i++)
            {
                // Returns null, ending the pass, when fewer than 3 cells remain or no shape in the
                // copy fits.
                BlockGroupGenData genData = GetAvailableGenBlockGroup(availableGrid - countGridsNum, blockGroupGenData);
                if (genData == null)
                {
                    break;
                }
                if (countGridsNum + genData.blockDatas.Length <= availableGrid)
                {
                    RandomFill(genData);
                }
                else
                {
                    // The round is repeated; the picked shape is still removed below, so the retry
                    // draws a different one.
                    i--;
                }
                blockGroupGenData.Remove(genData);
            }

            // Draws from remainAvailableGenBlockGroup without removing placed shapes, so a type
            // can repeat until maxNumPerObject. The pass ends when nothing fits, or after at most
            // 100 rounds.
            for (int i = 0; i < 100; i++)
            {
                BlockGroupGenData genData = GetAvailableGenBlockGroup(availableGrid - countGridsNum, remainAvailableGenBlockGroup);
                if (genData != null)
                {
                    if (countGridsNum + genData.blockDatas.Length <= availableGrid)
                    {
                        RandomFill(genData);
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }

            }

            for (int i = 0; i < excessObjects; i++)
            {
                // Each excess piece raises the count of a type already in totemCount, chosen by
                // HelperFunctions.ChooseRandomly, without touching layout or hint.
                KeyValuePair<int, int> kv = HelperFunctions.ChooseRandomly(totemCount);
                AddUnfillTotem(kv.Key);
            }
            // Shuffling changes which placement currentHintIndex points to, not the layout.
            HelperFunctions.Shuffle(hint);
        }

        /// <summary>
        /// Places one group. The first group of a question goes at a random origin; each later one
        /// goes where it touches the most occupied cells, with ties broken at random.
        /// </summary>
        private void RandomFill(BlockGroupGenData blockGroupGenData)
        {
            int neighberCount = 0;
            int closestNeighberCount = 0;
            List<Vector2> freeSpotPoint = new List<Vector2>();

            if (hint.Count == 0)
            {
                Vector2 lowestPoint = blockGroupGenData.lowestPoint;
                Vector2 topestPoint = blockGroupGenData.topestPoint;
                // The origin range keeps the footprint inside the map. With mapLength 5,
                // lowestPoint (0,0) and topestPoint (1,2), x is drawn from [0,3] and y from [0,2],
                // rounded up, so the far corner lands at most at (4,4).
                SetFillData(new Vector2(Mathf.Ceil(UnityEngine.Random.Range(0f, mapLength - (topestPoint.x - lowestPoint.x) - lowestPoint.x - 1)), Mathf.Ceil(UnityEngine.Random.Range(0f, mapLength - (topestPoint.y - lowestPoint.y) - lowestPoint.y - 1))), blockGroupGenData);
            }
            else
            {
                //循環地圖上每一個點
                for (int x = 0; x < mapLength; x++)
                {
                    for (int y = 0; y < mapLength; y++)
                    {
                        // CheckNearbyCount gets the same arguments once per block. A valid origin
                        // therefore scores its contact count times the block count, and any -1
                        // result marks the origin invalid.
                        neighberCount = 0;
                        //檢查這個方塊物件冰塊的方塊組合法性以及計算當前可接觸的方塊數
                        for (int i = 0; i < blockGroupGenData.blockDatas.Length; i++)
                        {
                            int count = CheckNearbyCount(x, y, blockGroupGenData.blockDatas);
                            if (count != -1)
                            {
                                //合法則可接觸的方塊數加上剩餘格子位置可接觸到的方塊數
                                neighberCount += count;
                            }
                            else
                            {
                                neighberCount = -1;
                                break;
                            }

                        }

                        // closestNeighberCount starts at 0, so invalid origins (-1) are never
                        // kept. Origins with no contact are kept only until one with contact
                        // appears. Example: scores 0, 4, 4 in that order keep only the last two.
                        if (closestNeighberCount < neighberCount)
                        {
                            closestNeighberCount = neighberCount;
                            freeSpotPoint.Clear();
                            freeSpotPoint.Add(new Vector2(x, y));
                        }
                        else if (neighberCount == closestNeighberCount)
                        {
                            freeSpotPoint.Add(new Vector2(x, y));
                        }
                    }
                }
                // If no origin is valid nothing is placed, and countGridsNum, hint and totemCount
                // stay unchanged.
                if (freeSpotPoint.Count > 0)
                {
                    SetFillData(freeSpotPoint[UnityEngine.Random.Range(0, freeSpotPoint.Count)], blockGroupGenData);
                }
            }
        }

        /// <summary>
        /// 算可接觸的方塊數
        /// </summary>
        private int CheckNearbyCount(int x, int y, BlockData[] blockData)
        {
            int neighberCount = 0;
            for (int i = 0; i < blockData.Length; i++)
            {
                int ax = x + (int)blockData[i].position.x;
                int ay = y + (int)blockData[i].position.y;
                if (ax >= 0 && ay >= 0 && ax < mapLength && ay < mapLength && layout[ax, ay] == 0)
                {
                    int leftX = ax - 1;
                    int rightX = ax + 1;
                    int upY = ay - 1;
                    int bottomY = ay + 1;

                    if (leftX >= 0)
                    {
                        if (layout[leftX, ay] != 0)
                        {
                            neighberCount += 1;
                        }
                    }
                    if (rightX < mapLength)
                    {
                        if (layout[rightX, ay] != 0)
                        {
                            neighberCount += 1;
                        }
                    }

                    if (upY >= 0)
                    {
                        if (layout[ax, upY] != 0)
                        {
                            neighberCount += 1;
                        }
                    }

                    if (bottomY < mapLength)
                    {
                        if (layout[ax, bottomY] != 0)
                        {
                            neighberCount += 1;
                        }
                    }
                }
                else
                {
                    return -1;
                }
            }

            return neighberCount;
        }

        /// <summary>
        /// Draws random shapes from the given list until one fits, removing each rejected shape
        /// from that list, so the caller's list shrinks. A shape fits when it has fewer cells than
        /// remain, so with 4 cells left a 4-cell shape is rejected. Its type must also be either in
        /// use but below maxNumPerObject, or new while fewer than objectPool types are in use.
        /// Returns null when under 3 cells remain or the list empties.
        /// </summary>
        private BlockGroupGenData GetAvailableGenBlockGroup(int remainGridNum,List<BlockGroupGenData> blockGroupGenDatas)
        {
            if (remainGridNum >= leastBlockGridNum)
            {
                while (blockGroupGenDatas.Count > 0)
                {
                    int random = UnityEngine.Random.Range(0, blockGroupGenDatas.Count);
                    BlockGroupGenData genData = blockGroupGenDatas[random];
                    if (remainGridNum > genData.blockDatas.Length)
                    {
                        if (totemCount.ContainsKey(genData.id))
                        {
                            if (totemCount[genData.id] >= maxNumPerObject)
                            {
                                blockGroupGenDatas.RemoveAt(random);
                            }
                            else
                            {
                                return blockGroupGenDatas[random];
                            }
                        }
                        else
                        {
                            if (objectPool <= totemCount.Count)
                            {
                                blockGroupGenDatas.RemoveAt(random);
                            }
                            else
                            {
                                return blockGroupGenDatas[random];
                            }
                        }
                    }
                    else
                    {
                        blockGroupGenDatas.RemoveAt(random);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Marks the group's cells as 1 in layout, adds their number to countGridsNum, records the
        /// hint and counts one piece of its type. Every cell at pos plus its offset must lie inside
        /// the map.
        /// </summary>
        private void SetFillData(Vector2 pos, BlockGroupGenData blockGroupGenData)
        {
            countGridsNum += blockGroupGenData.blockDatas.Length;
            for (int i = 0; i < blockGroupGenData.blockDatas.Length; i++)
            {
                int mapX = (int)(blockGroupGenData.blockDatas[i].position.x + pos.x);
                int mapY = (int)(blockGroupGenData.blockDatas[i].position.y + pos.y);
                layout[mapX, mapY] = 1;
            }
            hint.Add(new BlockGroupHint() { type = blockGroupGenData.id, mapPos = pos });
            AddUnfillTotem(blockGroupGenData.id);
        }

        /// <summary>
        /// Increments the type's count, starting a new entry at 1.
        /// </summary>
        private void AddUnfillTotem(int blockId)
        {
            if (totemCount.ContainsKey(blockId))
            {
                totemCount[blockId]++;
            }
            else
            {
                totemCount.Add(blockId, 1);
            }
        }

        /// <summary>
        /// Returns the cells of the group hinted at currentHintIndex in grid coordinates, each
        /// block's offset plus the hint origin. Offsets (0,0) and (1,0) at origin (2,3) give (2,3)
        /// and (3,3). currentHintIndex must be below hint.Count, and the type must be in
        /// availableGenblockGroup.
        /// </summary>
        public Vector2[] GetCurrentBlockWorldPosition()
        {
            List<Vector2> blockWorldPositions = new List<Vector2>();
            BlockGroupHint blockGroupHint = hint[currentHintIndex];
            BlockGroupGenData blockGroupData = GetBlockGroupGenDataById(blockGroupHint.type);
            for (int i = 0; i < blockGroupData.blockDatas.Length; i++)
            {
                Vector2 pos = blockGroupData.blockDatas[i].position;
                pos += blockGroupHint.mapPos;
                blockWorldPositions.Add(pos);
            }
            return blockWorldPositions.ToArray();
        }

        /// <summary>
        /// Fits mapLength cells and mapLength + 1 gaps into mapSize. With mapSize 900 and mapLength
        /// 5, space = (int)(900 / 93) = 9, and size = (900 − 9·6) / 5 = 846 / 5 = 169 under integer
        /// division.
        /// </summary>
        public void CalUnitSpaceAndSize(float mapSize)
        {
            unitBlockSpace = (int)(mapSize / (88 + mapLength));
            unitBlockSize = (int)(mapSize - (unitBlockSpace * (mapLength + 1))) / mapLength;
        }

        /// <summary>
        /// The block size is the panel size divided by a factor picked from the row count at two
        /// columns. For example, 5 types give 3 rows and /27, and more than 8 types give /30. The
        /// space keeps the map's space-to-size ratio, so CalUnitSpaceAndSize must run first.
        /// Example: a 540 panel gives size 20 and space 20·9/169 ≈ 1.07.
        /// </summary>
        public void CalUnfilledPanelSize(float unfilledBlocksPanelSize)
        {
            if (totemCount.Count <= 8)
            {
                int num = Mathf.CeilToInt(totemCount.Count / 2f);
                if (num == 1)
                {
                    unfilledPanelBlockSize = unfilledBlocksPanelSize / 18;
                }
                else if(num == 2)
                {
                    unfilledPanelBlockSize = unfilledBlocksPanelSize / 20;
                }
                else if (num == 3)
                {
                    unfilledPanelBlockSize = unfilledBlocksPanelSize / 27;
                }
                else
                {
                    unfilledPanelBlockSize = unfilledBlocksPanelSize / 30;
                }
            }
            else
            {
                unfilledPanelBlockSize = unfilledBlocksPanelSize / 30;
            }
            unfilledPanelBlockSpace = unfilledPanelBlockSize * unitBlockSpace / unitBlockSize;
        }
        /// <summary>
        /// Linear search over the level's shapes; null when no id matches.
        /// </summary>
        public BlockGroupGenData GetBlockGroupGenDataById(int id)
        {
            for (int i = 0; i < availableGenblockGroup.Length; i++)
            {
                if (availableGenblockGroup[i].id == id)
                {
                    return availableGenblockGroup[i];
                }
            }
            return null;
        }

        /// <summary>
        /// One single-entry dictionary per hint, keyed by the type id as a string with the origin
        /// as value, in the shuffled hint order; null when there are no hints.
        /// </summary>
        public List<Dictionary<string, ELLEVO.Vector2>> GetModelAns()
        {
            if (hint != null && hint.Count > 0)
            {
                List<Dictionary<string, ELLEVO.Vector2>> modelAns = new List<Dictionary<string, ELLEVO.Vector2>>();
                for (int i = 0; i < hint.Count; i++)
                {
                    modelAns.Add(new Dictionary<string, ELLEVO.Vector2>() { { hint[i].type.ToString(), new ELLEVO.Vector2(hint[i].mapPos.x, hint[i].mapPos.y) } });
                }
                return modelAns;
            }
            return null;
        }

        /// <summary>
        /// Same shape as GetModelAns, built from the pieces on the map. Every piece in
        /// blockDragViewsInMap must have currentAnsPos set, since reading Value of an empty
        /// nullable throws.
        /// </summary>
        public List<Dictionary<string, ELLEVO.Vector2>> GetPlayerAns()
        {
            if (blockDragViewsInMap != null && blockDragViewsInMap.Count > 0)
            {
                List<Dictionary<string, ELLEVO.Vector2>> playerAns = new List<Dictionary<string, ELLEVO.Vector2>>();
                for (int i = 0; i < blockDragViewsInMap.Count; i++)
                {
                    playerAns.Add(new Dictionary<string, ELLEVO.Vector2>() { { blockDragViewsInMap[i].blockQuestion.type.ToString(), new ELLEVO.Vector2(blockDragViewsInMap[i].currentAnsPos.Value.x, blockDragViewsInMap[i].currentAnsPos.Value.y) } });
                }
                return playerAns;
            }
            return null;
        }

        /// <summary>
        /// Normal and replay modes target the two-star score, training targets the progress
        /// object's target, which must have a value, and any other engine targets 0.
        /// </summary>
        void SetTargetScore()
        {
            if (GameGM.instance.currentGameEngine == GameController.GameEngine.normal)
            {
                targetScore = twoStarScore;
            }
            else if (GameGM.instance.currentGameEngine == GameController.GameEngine.replay)
            {
                targetScore = twoStarScore;
            }
            else if (GameGM.instance.currentGameEngine == GameController.GameEngine.training)
            {
                targetScore = ((TrainingProgress)currentTrainingProgress).target.Value;
            }
            else
            {
                targetScore = 0;
            }
        }
    }
}
