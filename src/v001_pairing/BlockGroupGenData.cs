/*
 * Sets up and looks up a fixed table of block-group shapes, filtered by size limit or found by id.
 * Each group lists its blocks as grid offsets from an anchor at (0, 0), with an image kind for
 * each block and two stored corners of its bounding box. GetBlockGroupGenData filters the table by
 * block count, and GetBlockGroupGenDataById finds one entry. Both hand back the table's own
 * objects, so BlockData.Clone is the way to get an independent copy of a block.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace v001_pairing
{
    /// <summary>
    /// One cell of a group. In every table entry, position is an offset from the group's anchor in
    /// whole grid units. No table block sets imageIndex, so it keeps its default of 0 for all of
    /// them.
    /// </summary>
    [Serializable]
    public class BlockData
    {
        public Vector2 position;
        public BlockImageType blockImageType;
        public int imageIndex;
        /// <summary>
        /// Builds a new BlockData with the same three field values. Vector2 is a struct, so
        /// position is copied by value, and editing the clone leaves the original block, and
        /// therefore the shared table, unchanged.
        /// </summary>
        public BlockData Clone()
        {
            return new BlockData
            {
                position = position,
                blockImageType = blockImageType,
                imageIndex = imageIndex
            };
        }
    }

    [Serializable]
    public class BlockGroupGenData
    {
        /// <summary>
        /// Stays -1 until set. Every table entry sets it, and ids 0 to 10 match their list
        /// positions, though GetBlockGroupGenDataById compares ids rather than relying on that.
        /// </summary>
        public int id = -1;

        /// <summary>
        /// Every entry includes a block at (0, 0), and the other offsets are relative to it. For
        /// example, id 0 stacks body blocks at (0, 0) and (0, 1), puts head at (0, 2), and places
        /// wings on either side at (-1, 2) and (1, 2).
        /// </summary>
        public BlockData[] blockDatas;

        /// <summary>
        /// lowestPoint holds the minimum x and minimum y over blockDatas, and topestPoint holds the
        /// maximum x and maximum y. For id 8, the blocks at (0, 0), (0, 1) and (1, 0) give (0, 0)
        /// and (1, 1). Both are stored rather than computed, so any edit to blockDatas needs both
        /// corners updated by hand.
        /// </summary>
        public Vector2 lowestPoint;
        public Vector2 topestPoint;
    }
    
    [Serializable]
    public class BlockGroupHint
    {
        public int type;
        public Vector2 mapPos;
    }

    public static class BlockGroupGenList
    {
        /// <summary>
        /// Block counts by id are 5 for ids 0 and 10, 4 for ids 1 to 3, and 3 for ids 4 to 9. Ids 1
        /// and 2, 4 and 5, and 8 and 9 are mirror pairs across x = 0, each swapping the
        /// right-facing image types for the left-facing ones.
        /// </summary>
        private static readonly List<BlockGroupGenData> blockGroupGenData = new List<BlockGroupGenData>()
        {
            new BlockGroupGenData
            {
                id = 0,
                blockDatas = new BlockData[]
                {
                    new BlockData { position = new Vector2( 0, 0), blockImageType = BlockImageType.body},
                    new BlockData { position = new Vector2( 0, 1), blockImageType = BlockImageType.body},
                    new BlockData { position = new Vector2( 0, 2), blockImageType = BlockImageType.head},
                    new BlockData { position = new Vector2(-1, 2), blockImageType = BlockImageType.leftWing},
                    new BlockData { position = new Vector2( 1, 2), blockImageType = BlockImageType.rightWing},
                },
                lowestPoint = new Vector2(-1, 0),
                topestPoint = new Vector2( 1, 2),
            },
            new BlockGroupGenData
            {
                id = 1,
                blockDatas = new BlockData[]
                {
                    new BlockData { position = new Vector2( 0, 0), blockImageType = BlockImageType.body},
                    new BlockData { position = new Vector2( 0, 1), blockImageType = BlockImageType.body},
                    new BlockData { position = new Vector2( 0, 2), blockImageType = BlockImageType.rightBird},
                    new BlockData { position = new Vector2( 1, 2), blockImageType = BlockImageType.rightBeak},
                },
                lowestPoint = new Vector2( 0, 0),
                topestPoint = new Vector2( 1, 2),
            },
            new BlockGroupGenData
            {
                id = 2,
                blockDatas = new BlockData[]
                {
                    new BlockData { position = new Vector2( 0, 0), blockImageType = BlockImageType.body},
                    new BlockData { position = new Vector2( 0, 1), blockImageType = BlockImageType.body},
                    new BlockData { position = new Vector2( 0, 2), blockImageType = BlockImageType.leftBird},
                    new BlockData { position = new Vector2(-1, 2), blockImageType = BlockImageType.leftBeak},
                },
                lowestPoint = new Vector2(-1, 0),
                topestPoint = new Vector2( 0, 2),
            },
            new BlockGroupGenData
            {
                id = 3,
                blockDatas = new BlockData[]
                {
                    new BlockData { position = new Vector2( 0, 0), blockImageType = BlockImageType.body},
                    new BlockData { position = new Vector2( 0, 1), blockImageType = BlockImageType.head},
                    new BlockData { position = new Vector2(-1, 1), blockImageType = BlockImageType.leftWing},
                    new BlockData { position = new Vector2( 1, 1), blockImageType = BlockImageType.rightWing},
                },
                lowestPoint = new Vector2(-1, 0),
                topestPoint = new Vector2( 1, 1),
            },
            new BlockGroupGenData
            {
                id = 4,
                blockDatas = new BlockData[]
                {
                    new BlockData { position = new Vector2( 0, 0), blockImageType = BlockImageType.body},
                    new BlockData { position = new Vector2( 0, 1), blockImageType = BlockImageType.rightBird},
                    new BlockData { position = new Vector2( 1, 1), blockImageType = BlockImageType.rightBeak},
                },
                lowestPoint = new Vector2( 0, 0),
                topestPoint = new Vector2( 1, 1),
            },
            new BlockGroupGenData
            {
                id = 5,
                blockDatas = new BlockData[]
                {
                    new BlockData { position = new Vector2( 0, 0), blockImageType = BlockImageType.body},
                    new BlockData { position = new Vector2( 0, 1), blockImageType = BlockImageType.leftBird},
                    new BlockData { position = new Vector2(-1, 1), blockImageType = BlockImageType.leftBeak},
                },
                lowestPoint = new Vector2(-1, 0),
                topestPoint = new Vector2( 0, 1),
            },
            new BlockGroupGenData
            {
                id = 6,
                blockDatas = new BlockData[]
                {
                    new BlockData { position = new Vector2( 0, 0), blockImageType = BlockImageType.head},
                    new BlockData { position = new Vector2(-1, 0), blockImageType = BlockImageType.leftWing},
                    new BlockData { position = new Vector2( 1, 0), blockImageType = BlockImageType.rightWing},
                },
                lowestPoint = new Vector2(-1, 0),
                topestPoint = new Vector2( 1, 0),
            },
            new BlockGroupGenData
            {
                id = 7,
                blockDatas = new BlockData[]
                {
                    new BlockData { position = new Vector2( 0, 0), blockImageType = BlockImageType.body},
                    new BlockData { position = new Vector2( 0, 1), blockImageType = BlockImageType.body},
                    new BlockData { position = new Vector2( 0, 2), blockImageType = BlockImageType.head},
                },
                lowestPoint = new Vector2( 0, 0),
                topestPoint = new Vector2( 0, 2),
            },
            new BlockGroupGenData
            {
                id = 8,
                blockDatas = new BlockData[]
                {
                    new BlockData { position = new Vector2( 0, 0), blockImageType = BlockImageType.rightBird},
                    new BlockData { position = new Vector2( 0, 1), blockImageType = BlockImageType.hat},
                    new BlockData { position = new Vector2( 1, 0), blockImageType = BlockImageType.rightBeak},
                },
                lowestPoint = new Vector2( 0, 0),
                topestPoint = new Vector2( 1, 1),
            },
            new BlockGroupGenData
            {
                id = 9,
                blockDatas = new BlockData[]
                {
                    new BlockData { position = new Vector2( 0, 0), blockImageType = BlockImageType.leftBird},
                    new BlockData { position = new Vector2( 0, 1), blockImageType = BlockImageType.hat},
                    new BlockData { position = new Vector2(-1, 0), blockImageType = BlockImageType.leftBeak},
                },
                lowestPoint = new Vector2(-1, 0),
                topestPoint = new Vector2( 0, 1),
            },
            new BlockGroupGenData
            {
                id = 10,
                blockDatas = new BlockData[]
                {
                    new BlockData { position = new Vector2( 0, 0), blockImageType = BlockImageType.body},
                    new BlockData { position = new Vector2( 0, 1), blockImageType = BlockImageType.head},
                    new BlockData { position = new Vector2( 0, 2), blockImageType = BlockImageType.hat},
                    new BlockData { position = new Vector2(-1, 1), blockImageType = BlockImageType.leftWing},
                    new BlockData { position = new Vector2( 1, 1), blockImageType = BlockImageType.rightWing},
                },
                lowestPoint = new Vector2(-1, 0),
                topestPoint = new Vector2( 1, 2),
            },
        };

            /// <summary>
            /// Walks the table in order and keeps each group whose block count is at most
            /// maxObjectSize, so the result stays in id order. With 3 it returns ids 4 to 9, six
            /// groups, and with 4 it adds ids 1 to 3. With 2 or less it returns an empty array, and
            /// with 5 or more it returns all eleven.
            /// </summary>
            public static BlockGroupGenData[] GetBlockGroupGenData(int maxObjectSize)
            {
                List<BlockGroupGenData> blockGroupGenDatas = new List<BlockGroupGenData>();

                for (int i = 0; i < blockGroupGenData.Count; i++)
                {
                    if (blockGroupGenData[i].blockDatas.Length <= maxObjectSize)
                    {
                        // Adds the table object itself, not a copy, so changing a returned group
                        // or its blocks changes it for every later caller.
                        blockGroupGenDatas.Add(blockGroupGenData[i]);
                    }
                }

                return blockGroupGenDatas.ToArray();
            }

            /// <summary>
            /// Linear scan that returns the first entry whose id matches, so only the first of any
            /// duplicate ids could ever be returned. An id outside 0 to 10, such as -1, yields
            /// null, and callers must check for it.
            /// </summary>
            public static BlockGroupGenData GetBlockGroupGenDataById(int id)
            {
                for (int i = 0; i < blockGroupGenData.Count; i++)
                {
                    if (blockGroupGenData[i].id == id)
                    {
                        return blockGroupGenData[i];
                    }
                }

                return null;
            }
        }
    }
