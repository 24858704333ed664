/*
 * Spawns, tracks and removes signal views. Init takes the shared sprites and color pool and starts
 * empty lists. CreateSignal instantiates a signal at its lane's start point, runs its Movement
 * coroutine on this presenter, and routes its collisions to onSignalCollision. On a collision, the
 * signal's destroy event is wired to SignalDestroy. RemoveAllSignal stops all movement and
 * destroys every tracked signal, while DisappearAllSignal stops movement and only plays the
 * disappear animation.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

namespace f008_colorshape
{
    public class SignalViewPresenter : GameViewPresenterBase
    {
        private Sprite[] _lines;
        private Sprite[] _back;
        private Sprite[] _img;

        public SignalView signalPrefab;

        private Color[] _colorPool;

        public GameObject[] startPositionPrefab;

        public GameObject signalParent;

        public List<SignalView> listOfSignals;

        /// <summary>
        /// The movement coroutines run on this presenter rather than on the signals, so they have
        /// to be stopped through this presenter.
        /// </summary>
        public List<Coroutine> listOfSignalMovement;

        public OnSignalCollisionEvent onSignalCollision;

        public void Init(SignalAndTargetDataClass data)
        {
            listOfSignals = new List<SignalView>();
            listOfSignalMovement = new List<Coroutine>();

            _lines = data.lines;
            _back = data.back ;
            _img = data.img;
            _colorPool = data.colorPool;
        }

        public Vector3 CreateSignal(SignalAttr _attr, Vector2 finalPosition, float _speed)
        {
            // lineId picks the start point, typeId picks the picture and line sprites, and colorId
            // picks the color. Each must be in range for its array.
            var spawnPosition = startPositionPrefab[_attr.lineId].transform.position;
            var newSignal = Instantiate(signalPrefab, spawnPosition, Quaternion.identity, signalParent.transform);
            newSignal.SignalSetup(_img[_attr.typeId], _lines[_attr.typeId], _attr, _colorPool[_attr.colorId]);
            listOfSignalMovement.Add(StartCoroutine(newSignal.Movement(finalPosition, _speed)));
            listOfSignals.Add(newSignal);

            // Clears any existing listeners before adding one, so only this presenter handles the
            // signal's collisions.
            newSignal.onSignalCollision.RemoveAllListeners();
            newSignal.onSignalCollision.AddListener(SignalCollision);
            return spawnPosition;
        }

        private void SignalCollision(SignalView sv, Collider2D obj) {
            // RemoveAllListeners before AddListener keeps repeated collisions on one signal from
            // registering SignalDestroy more than once.
            sv.onDestroySignal.RemoveAllListeners();
            sv.onDestroySignal.AddListener(SignalDestroy);
            onSignalCollision.Invoke(sv, obj);
        }

        /// <summary>
        /// SwitchSignalSetup runs on this presenter, so the switch trigger fires one frame after
        /// this call.
        /// </summary>
        public void SwitchSignal(SignalView sv, SignalAttr _attr) {
            Debug.Log("SwitchSignal");
            StartCoroutine(sv.SwitchSignalSetup(_colorPool[_attr.colorId], _img[_attr.typeId], _lines[_attr.typeId],
                _attr));
        }

        private void SignalDestroy(SignalView sv)
        {
            listOfSignals.Remove(sv);
            Destroy(sv.gameObject);
        }

        public void RemoveAllSignal()
        {
            for (var i = 0; i < listOfSignalMovement.Count; i++) {
                StopCoroutine(listOfSignalMovement[i]);
            }

            listOfSignalMovement = new List<Coroutine>();

            for (var i = 0; i < listOfSignals.Count; i++) {
                Destroy(listOfSignals[i].gameObject);
            }

            listOfSignals = new List<SignalView>();
        }

        /// <summary>
        /// Signals stay in listOfSignals after this, so a later RemoveAllSignal still destroys
        /// them.
        /// </summary>
        public void DisappearAllSignal()
        {
            while (listOfSignalMovement.Count > 0) {
                StopCoroutine(listOfSignalMovement[0]);
                listOfSignalMovement.RemoveAt(0);
            }

            for (var i = 0; i < listOfSignals.Count; i++) {
                listOfSignals[i].DisappearAnim();
            }
        }

        void OnDestroy() {
            if (onSignalCollision != null) {
                onSignalCollision.RemoveAllListeners();
            }
        }

        void Update()
        {
        }
    }
}
