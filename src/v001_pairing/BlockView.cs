/*
 * Places, mirrors and colours one block image from its BlockData. Init must set blockData before
 * SetSize reads it. Awake caches the RectTransform and Animator that SetSize and BlockFlip use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace v001_pairing
{
    public class BlockView : MonoBehaviour
    {
        RectTransform rectTransform;
        Animator animator;
        public List<Image> colorSetA;
        public List<Image> colorSetB;
        public BlockData blockData;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            animator = GetComponent<Animator>();
        }


        public void Init(BlockData blockData)
        {
            this.blockData = blockData;
        }

        public void SetSize(float blockSize, float blockSpace)
        {
            int dir = 1;         // 左右反転を見たす

            // 方向を割り出し
            if (blockData.blockImageType == BlockImageType.leftBeak)
            {
                dir *= -1;
            }
            else if (blockData.blockImageType == BlockImageType.leftBird)
            {
                if (blockData.imageIndex == 0)
                    dir *= -1;
            }
            else if (blockData.blockImageType == BlockImageType.rightBird)
            {
                if (blockData.imageIndex == 1)
                    dir *= -1;
            }
            else if (blockData.blockImageType == BlockImageType.rightWing)
            {
                dir *= -1;
            }

            float imageSize = 1.4463277f * blockSize;

            Vector2 pos = new Vector2(
                blockData.position.x * (blockSize + blockSpace),
                blockData.position.y * (blockSize + blockSpace));
            // A negative x scale flips the image horizontally. For example, blockSize 100,
            // blockSpace 10 and position (2,-1) give anchoredPosition (220,-110), and the scale is
            // about (-1.446, 1.446) when mirrored.
            Vector2 size = new Vector2(imageSize / 100 * dir, imageSize / 100);
            rectTransform.anchoredPosition = pos;
            rectTransform.localScale = size;
        }

        public void SetColor(Color setA, Color setB)
        {
            // Every image in colorSetA gets setA, and every image in colorSetB gets setB.
            for(int i = 0, ni=colorSetA.Count; i < ni; i++)
            {
                colorSetA[i].color = setA;
            }
            for (int i = 0, ni = colorSetB.Count; i < ni; i++)
            {
                colorSetB[i].color = setB;
            }
        }
        public void BlockFlip()
        {
            animator.SetTrigger("flip");
        }
    }
}
