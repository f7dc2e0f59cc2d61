/*
 * Animates a sub-ribbon panel that opens from a ribbon button. On show it slides the panel to a
 * target position while its CanvasGroup fades in; on hide it slides and fades out, then destroys
 * or deactivates itself. Init gathers the parent METoggleRibbon, the CanvasGroup and one
 * METoggleSubRibbon per child, and then runs the MEPanel base initialization. The owning
 * METoggleRibbon writes ParentHeight before toggling the panel, and every slide distance adds it
 * to SlideOffset. OnHide reacts to an event carrying a panel name and closes this panel when a
 * different one is named, clearing the button's reference to it.
 */
using DG.Tweening;
using DraraVel.Eventing;
using System.Collections.Generic;
using UnityEngine;

namespace Bubbles.UI.ME
{
    public class MEPanelSubRibbon : MEPanel
    {
        #region Fields
        /* PUBLIC */
        [Header("CORE")]
        public string Category;

        /* PRIVATE */
        [Header("TWEENING")]
        private Tween OnShowTweenFade;
        /// <summary>
        /// The fade tweens run alongside the inherited slide tweens with the same duration; their
        /// params are built in SetTweenParams.
        /// </summary>
        private Tween OnHideTweenFade;
        private TweenParams OnShowTweenFadeParams;
        private TweenParams OnHideTweenFadeParams;
        #endregion // Fields

        #region Properties
        /* PUBLIC */
        public float ParentHeight;

        /* SERIALIZED */
        [SerializeField] private bool DontDestroyOnHide;

        /* PRIVATE */
        public METoggleRibbon AssociatedToggleRibbon { get; private set; }
        /// <summary>
        /// Has one entry per child transform, in child order; a child without METoggleSubRibbon
        /// adds a null entry.
        /// </summary>
        public List<METoggleSubRibbon> AssociatedSubRibbonToggles { get; private set; }
        private CanvasGroup AssociatedCanvasGroup { get; set; }
        #endregion // Properties

        /**************
        *   CORE
        ***************/

        #region Initialization behaviour

        protected override void Init()
        {
            // Each reference is looked up only while it is still unset, so a repeated Init keeps
            // existing values; the ribbon button must be this object's direct parent.
            if (AssociatedToggleRibbon == null)
                AssociatedToggleRibbon = this.transform.parent.GetComponent<METoggleRibbon>();
            if (AssociatedCanvasGroup == null)
                AssociatedCanvasGroup = GetComponent<CanvasGroup>();
            if (AssociatedSubRibbonToggles == null)
            {
                AssociatedSubRibbonToggles = new List<METoggleSubRibbon>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    AssociatedSubRibbonToggles.Add(transform.GetChild(i).GetComponent<METoggleSubRibbon>());
                }
            }

            base.Init();
        }

        protected override void SetInitialPosition()
        {
            // The position at spawn becomes InitialPosition, which OnAnimateShow compares against
            // to decide whether to reset before sliding.
            InitialPosition = Position;
            ResetPosition();
        }

        /// <summary>
        /// AutoKill is off for all four params, so the tweens survive completion and OnAnimateHide
        /// can still query and complete the show slide.
        /// </summary>
        protected override void SetTweenParams()
        {
            // Slide
            OnShowTweenSlideParams = new TweenParams()
                                        .SetAutoKill(false)
                                        .SetEase(Ease.InSine)
                                        .OnStart(delegate ()
                                        {
                                            // Activate this object if currently not active (otherwise, it will not play the animation correctly)
                                            if (!IsVisible())
                                                Show();
                                        });
            // When the hide slide completes, a visible panel without DontDestroyOnHide is
            // destroyed; otherwise it is deactivated and moved back to its initial position for
            // reuse.
            OnHideTweenSlideParams = new TweenParams()
                                        .SetAutoKill(false)
                                        .SetEase(Ease.OutSine)
                                        .OnComplete(delegate ()
                                        {
                                            if (IsVisible() && !DontDestroyOnHide)
                                                Destroy(gameObject);
                                            else
                                            {
                                                gameObject.SetActive(false);
                                                ResetPosition();
                                            }
                                        });

            // Fade
            OnShowTweenFadeParams = new TweenParams()
                                        .SetAutoKill(false)
                                        .SetEase(Ease.InSine);
            OnHideTweenFadeParams = new TweenParams()
                                        .SetAutoKill(false)
                                        .SetEase(Ease.OutSine);
        }

        #endregion // Initialization behaviour

        #region Event listeners
        /// <summary>
        /// Event listener whose first parameter is a panel name. With no parameters nothing
        /// happens, and a name equal to this object's name leaves the panel open.
        /// </summary>
        public void OnHide(string message, params object[] p)
        {
            // Check if this ribbon open a new ribbon
            if (p != null && p.Length > 0)
            {
                if (gameObject.name != (string)p[0])
                {
                    // A different panel was named, so this one animates out and the button's
                    // reference is dropped, which makes its IsSubRibbonVisible report false.
                    OnAnimateHide();

                    // Remove reference to current subribbon
                    AssociatedToggleRibbon.AssociatedSubRibbon = null;
                }
            }
        }
        #endregion // Event listeners

        /**************
        *   RENDER
        ***************/

        #region Render Toggle
        public override void OnAnimateShow()
        {
            Debug.Log("[<b>OnShow</b>] Animating ME panel <i>" + Panel.gameObject.name + "</i>...", this);

            // Set panel position as the initial one
            if (Position != InitialPosition)
                ResetPosition();

            // Compute slide offset
            float slideOffset = SlideOffset + ParentHeight;
            // The target is an absolute local coordinate, not a shift: with SlideOffset 10 and
            // ParentHeight 40 the offset is 50, so UP moves local Y to 50, DOWN to -50, LEFT moves
            // local X to -50 and RIGHT to 50.
            switch (InitialSlideDirection)
            {
                case InitialSlideDirectionType.UP:
                    OnShowTweenSlide = Panel.DOLocalMoveY(slideOffset, SlideDuration).SetAs(OnShowTweenSlideParams);
                    break;
                case InitialSlideDirectionType.DOWN:
                    OnShowTweenSlide = Panel.DOLocalMoveY(-1 * slideOffset, SlideDuration).SetAs(OnShowTweenSlideParams);
                    break;
                case InitialSlideDirectionType.LEFT:
                    OnShowTweenSlide = Panel.DOLocalMoveX(-1 * slideOffset, SlideDuration).SetAs(OnShowTweenSlideParams);
                    break;
                case InitialSlideDirectionType.RIGHT:
                    OnShowTweenSlide = Panel.DOLocalMoveX(slideOffset, SlideDuration).SetAs(OnShowTweenSlideParams);
                    break;
            }

            // Play fade tween
            OnShowTweenFade = AssociatedCanvasGroup.DOFade(1, SlideDuration).SetAs(OnShowTweenFadeParams);
        }

        /// <summary>
        /// Uses the same directional targets as OnAnimateShow and fades the CanvasGroup to 0. The
        /// completion handler set in SetTweenParams then decides between destroying and
        /// deactivating the panel.
        /// </summary>
        public override void OnAnimateHide()
        {
            // A show slide that is still running is completed first, snapping the panel to its end
            // position before the hide slide starts.
            Debug.Log("[<b>OnHide</b>] Animating ME panel <i>" + Panel.gameObject.name + "</i>...", this);

            // Complete show animation if still ongoing
            if (OnShowTweenSlide.IsPlaying())
                OnShowTweenSlide.Complete();

            // Play hide animation
            float slideOffset = SlideOffset + ParentHeight;
            switch (InitialSlideDirection)
            {
                case InitialSlideDirectionType.UP:
                    OnHideTweenSlide = Panel.DOLocalMoveY(slideOffset, SlideDuration).SetAs(OnHideTweenSlideParams);
                    break;
                case InitialSlideDirectionType.DOWN:
                    OnHideTweenSlide = Panel.DOLocalMoveY(-1 * slideOffset, SlideDuration).SetAs(OnHideTweenSlideParams);
                    break;
                case InitialSlideDirectionType.LEFT:
                    OnHideTweenSlide = Panel.DOLocalMoveX(-1 * slideOffset, SlideDuration).SetAs(OnHideTweenSlideParams);
                    break;
                case InitialSlideDirectionType.RIGHT:
                    OnHideTweenSlide = Panel.DOLocalMoveX(slideOffset, SlideDuration).SetAs(OnHideTweenSlideParams);
                    break;
            }

            // Play fade tween
            OnHideTweenFade = AssociatedCanvasGroup.DOFade(0, SlideDuration).SetAs(OnHideTweenFadeParams);
        }
        #endregion // Render Toggle
    }
}
