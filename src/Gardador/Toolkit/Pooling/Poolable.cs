using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


namespace Gardador.Toolkit.Pooling
{
    /// <summary>
    /// Base class for all poolable objects. Handles tedious internal tasks such as binding, parenting and pooling.
    /// </summary>
    public class Poolable : MonoBehaviour
    {
        /// <summary>
        /// Parent transform of the pooled object.
        /// </summary>
        public Transform parentObject { get;  internal set; }
        /// <summary>
        /// Is the object active?
        /// </summary>
        public bool isAlive { get; internal set; }
        /// <summary>
        /// The poolindex where this object belongs.
        /// </summary>
        public int poolIndex { get; private set; }

        /// <summary>
        /// Object that is followed.
        /// </summary>
        [HideInInspector] public Transform bindObject = null;
        /// <summary>
        /// Position offset of the bound object.
        /// </summary>
        [HideInInspector] public Vector3 bindOffset = Vector3.zero;
        bool latePopWhenActive = false;


        protected virtual void Awake() {
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// A popped object may still be inactive (Pop with autoActivate false), so the late-pop
        /// event waits until OnEnable.
        /// </summary>
        internal void Internal_OnPop()
        {
            if(gameObject.activeSelf)
                StartCoroutine(DelayedOnpopEvent());
            else
                latePopWhenActive = true;
        }

        /// <summary>
        /// Starts the binding loop and the late-pop event deferred from Internal_OnPop; the flag is
        /// cleared so re-enabling does not repeat them.
        /// </summary>
        void OnEnable()
        {
            if(latePopWhenActive) {
                StartCoroutine(UpdateBinding());
                StartCoroutine(DelayedOnpopEvent());
                latePopWhenActive = false;
            }
        }

        protected internal virtual void OnPop() {
            if(gameObject.activeSelf)
                StartCoroutine(UpdateBinding());
        }

        protected virtual void OnLatePop()
        {
            
        }

        /// <summary>
        /// Returns the object under its pool container and drops any binding, so a reused object
        /// never follows its previous target.
        /// </summary>
        protected internal virtual void OnPush()
        {
            if(transform.parent != parentObject)
            transform.parent = parentObject;

           
            latePopWhenActive = false;
            bindObject = null;
        }  

        internal void SetOwner(int poolIndex) {
            this.poolIndex = poolIndex;
        }

        /// <summary>
        /// Inserts the object to the objectpool.
        /// </summary>
        public void Push() {
            PoolDatabase.Push(this);
        }

        /// <summary>
        /// Delayed removal of the object.
        /// </summary>
        public void Push(float t) {
            StartCoroutine(DelayedPush(t));
        }


        /// <summary>
        /// If the object is pushed by other means before the delay ends, this push is ignored
        /// because Push only acts on live objects.
        /// </summary>
        IEnumerator DelayedPush(float t) {
            yield return new WaitForSeconds(t);
            PoolDatabase.Push(this);
        }

        /// <summary>
        /// Runs OnLatePop at the end of the frame it was popped, and skips it if the object was
        /// pushed back in the meantime.
        /// </summary>
        IEnumerator DelayedOnpopEvent()
        {
            yield return new WaitForEndOfFrame();
            if(isAlive) OnLatePop();

        }

        /// <summary>
        /// Copies only the position, offset by bindOffset; the loop ends once the object is pushed
        /// or the binding is cleared.
        /// </summary>
        IEnumerator UpdateBinding() {
            while(isAlive && null != bindObject) {
                
                if(null != bindObject)
                    transform.position = bindObject.position + bindOffset;
               
                yield return null;
            }
        }
    }
}
