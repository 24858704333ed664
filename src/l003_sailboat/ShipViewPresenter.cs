/*
 * Keeps one spawned ShipView under shipParent and forwards position, animation and particle calls
 * to it. CreateShip must run before the forwarding methods, since each of them dereferences
 * currentShip. Init removes any ship that is already there. DestroyAnim instead waits until the
 * ship raises onShipToBeDestroy and then calls DestroyCurrentShip.
 */
using UnityEngine;

namespace l003_sailboat
{
    public class ShipViewPresenter : GameViewPresenterBase
    {
        public ShipView []shipPrefabs;

        public GameObject leftEnd;
        public GameObject rightEnd;
        public GameObject startPos;
        public GameObject shipParent;

        public ShipView currentShip;

        public AudioClip boostSFX;

        public void Init()
        {
            DestroyCurrentShip();
        }

        public void CreateShip(int number)
        {
            // Numbers past the last prefab fall back to the last one: with three prefabs, 5
            // becomes 2.
            if (number >= shipPrefabs.Length)
            {
                number = shipPrefabs.Length - 1;
            }
            // The new ship is placed at startPos's local position, parented to shipParent, and
            // gets the same end markers through Init.
            currentShip = Instantiate(shipPrefabs[number], startPos.transform.localPosition, Quaternion.identity, shipParent.transform);
            currentShip.Init(leftEnd.transform, rightEnd.transform, startPos.transform);
        }

        public void SetPosition(float lerpPercent)
        {
            currentShip.SetPosition(lerpPercent);
        }

        public float GetLeftToRightEndPosition()
        {
            return currentShip.GetLeftToRightEndPosition(); 
        }

        public float GetStartToToRightEndPosition()
        {
            return currentShip.GetStartToRightEndPosition();
        }

        public void SetBoostPosition(float boostPercent)
        {
            currentShip.SetBoostPosition(boostPercent);
        }

        public void DestroyAnim()
        {
            currentShip.DestroyAnim();
            
            // Clearing the listeners before adding one means repeated DestroyAnim calls register
            // DestroyCurrentShip only once.
            currentShip.onShipToBeDestroy.RemoveAllListeners();
            currentShip.onShipToBeDestroy.AddListener(DestroyCurrentShip);
        }

        public void BoostAnim(float speed)
        {
            currentShip.BoostAnim(speed);
        }

        public void IdleAnim(float speed)
        {
            currentShip.IdleAnim(speed);
        }

        public void PlayParticle(bool play)
        {
            currentShip.PlayParticle(play);
        }

        public void DestroyCurrentShip()
        {
            // currentShip is not cleared after Destroy, but Unity's overloaded equality reports
            // destroyed objects as null, so a second call skips.
            if(currentShip != null)
                Destroy(currentShip.gameObject);
        }

        void Start()
        {
        }

        void Update()
        {

        }
    }
}
