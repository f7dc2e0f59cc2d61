/*
 * Base for side panels that slide in and out with DOTween. Awake runs Init before the base Awake;
 * Init fills missing references, and unless tweening is turned off it places the panel one width
 * or height away from its current spot. Init then builds reusable tween settings and activates or
 * deactivates the panel. OnToggle plays the show or hide slide, and activation is tied to the
 * tween callbacks: the panel is shown when the show slide starts and hidden when the hide slide
 * completes.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using System;

namespace Bubbles.UI.ME
{
	public abstract class MEPanel : MyMonoBehaviour
	{
		#region INIT MEMBERS
		[Header("INIT MEMBERS")]
		[SerializeField] public HorizontalLayoutGroup HorizontalGroup = null;
		[SerializeField] protected bool IsVisibleOnStart = false;

		#endregion

		#region REFERENCES
		[Header("REFERENCES")]
		[SerializeField] protected RectTransform Panel = null;
		#endregion

		#region TWEENS
		[Header("TWEENS")]
		[SerializeField] bool NoTween = false;
		[SerializeField] protected InitialSlideDirectionType InitialSlideDirection;
		public enum InitialSlideDirectionType { UP, DOWN, LEFT, RIGHT };
		[Space]
		[SerializeField]
		[Range(0.1f, 1.2f)]
		[Tooltip("The length of the sliding animation applyed when toggle On/Off the panel.\nThe will affect both the OnShow() and OnHide() methods.")]
		protected float SlideDuration = 0.4f;
		[SerializeField]
		[Tooltip("The extra offset applied to the end position of each sliding animation.\nAn offset of 0 will only move the panel from its own width/height (depending on wich sliding animation was chosen).")]
		protected float SlideOffset = 20;
		#endregion

		[Space]
		protected Tween OnShowTweenSlide;
		protected Tween OnHideTweenSlide;

		protected TweenParams OnShowTweenSlideParams;
		protected TweenParams OnHideTweenSlideParams;

		/// <summary>
		/// Backs only GetInitialPosition and SetInitialPosition(Vector3); the slides read and write
		/// the InitialPosition property instead.
		/// </summary>
		protected Vector3 initialPosition = new Vector3(0, 0, 0);


		protected virtual void Init()
		{
			if(HorizontalGroup == null) 
			{
				HorizontalGroup = GetComponent<HorizontalLayoutGroup>();
			}

			if (Panel == null)
			{
				Panel = GetComponent<RectTransform>();
			}

			if (!NoTween)
			{
				// Must run while the panel is still at its layout position, because the offset is
				// taken from the current world position and the rect size.
				SetInitialPosition();

				SetTweenParams();

				if (IsVisibleOnStart)
				{
					Show();
				}
				else
				{
					Hide();
				}
			}
		}

		public override void Awake()
		{
			Init();

			base.Awake();
		}

		protected virtual void SetInitialPosition()
		{
			switch (InitialSlideDirection)
			{
				case InitialSlideDirectionType.UP:
					// The start sits opposite the slide direction: for UP, a panel at world y 500
					// with height 200 starts at y 300.
					InitialPosition = new Vector3(X, Y - Height, Z);
					break;

				case InitialSlideDirectionType.DOWN:
					InitialPosition = new Vector3(X, Y + Height, Z);
					break;

				case InitialSlideDirectionType.LEFT:
					InitialPosition = new Vector3(X + Width, Y, Z);
					break;

				case InitialSlideDirectionType.RIGHT:
					InitialPosition = new Vector3(X - Width, Y, Z);
					break;
			}

			ResetPosition();
		}

		protected virtual void SetTweenParams()
		{
			// Auto-kill is off so finished tweens stay alive and can still be queried with
			// IsPlaying or completed later.
			OnShowTweenSlideParams = new TweenParams().
				SetAutoKill(false).
				SetEase(DG.Tweening.Ease.InOutQuart).
				OnStart(() => {
					// Activates the panel as the slide begins, so it is visible while it moves.
					if (!IsVisible()) { Show(); }
				});

			OnHideTweenSlideParams = new TweenParams().
				SetAutoKill(false).
				SetEase(DG.Tweening.Ease.InOutQuart).
				OnComplete(() => {
					// Deactivates only after the slide finishes, so the hide motion is seen.
					if (IsVisible()) { Hide(); }
				});
		}

		#region GETTERS
		public Vector3 Position
		{
			get
			{
				return Panel.position;
			}
		}

		public float X
		{
			get
			{
				return Position.x;
			}
		}

		public float Y
		{
			get
			{
				return Position.y;
			}
		}

		public float Z
		{
			get
			{
				return Position.z;
			}
		}

		public Vector3 InitialPosition
		{
			get;
			protected set;
		}

		public float InitialX
		{
			get
			{
				return InitialPosition.x;
			}
		}

		public float InitialY
		{
			get
			{
				return InitialPosition.y;
			}
		}

		public float InitialZ
		{
			get
			{
				return InitialPosition.z;
			}
		}

		public float Width
		{
			get
			{
				return Panel.rect.width;
			}
		}

		public float Height
		{
			get
			{
				return Panel.rect.height;
			}
		}

		public float ScaleX
		{
			get
			{
				return Panel.localScale.x;
			}
		}

		public float ScaleY
		{
			get
			{
				return Panel.localScale.y;
			}
		}
		#endregion

		#region SETTERS
		public Vector3 GetInitialPosition()
		{
			return initialPosition;
		}

		public void SetInitialPosition(Vector3 position)
		{
			initialPosition = position;
		}
		#endregion

		protected void Show() {
			Panel.gameObject.SetActive(true);
		}

		protected void Hide() {
			Panel.gameObject.SetActive(false);
		}

		public bool IsVisible() { 
			// activeInHierarchy is false when any parent is inactive, so OnToggle then takes the
			// show branch even if the panel itself is active.
			return Panel.gameObject.activeInHierarchy; 
		}

		#region ANIMATIONS
		protected void ResetPosition()
		{
			Panel.position = InitialPosition;
		}

		private void ResetX()
		{
			Panel.position = new Vector3(InitialX, Y, Z);
		}

		private void ResetY()
		{
			Panel.position = new Vector3(X, InitialY, Z);
		}

		private void ResetZ()
		{
			Panel.position = new Vector3(X, Y, InitialZ);
		}

		public virtual void OnToggle()
		{
			if (!IsVisible())
			{
				OnAnimateShow();
			}
			else
			{
				OnAnimateHide();
			}
		}

		public virtual void OnAnimateShow()
		{
			Debug.Log("[<b>OnShow</b>] Animating ME panel <i>" + Panel.gameObject.name + "</i>...");
			// Snaps back to the start before each show, so repeated shows begin from the same
			// place.
			if (Position != InitialPosition)
			{
				ResetPosition();
			}
			switch (InitialSlideDirection)
			{
				case InitialSlideDirectionType.UP:
					// DOLocalMoveY takes an end value, not a delta, so the panel ends at local y
					// equal to SlideOffset, 20 by default.
					OnShowTweenSlide = Panel.DOLocalMoveY(SlideOffset, SlideDuration).SetAs(OnShowTweenSlideParams);
					break;

				case InitialSlideDirectionType.DOWN:
					OnShowTweenSlide = Panel.DOLocalMoveY(-1f * SlideOffset, SlideDuration).SetAs(OnShowTweenSlideParams);
					break;

				case InitialSlideDirectionType.LEFT:
					OnShowTweenSlide = Panel.DOLocalMoveX(-1f * SlideOffset, SlideDuration).SetAs(OnShowTweenSlideParams);
					break;

				case InitialSlideDirectionType.RIGHT:
					OnShowTweenSlide = Panel.DOLocalMoveX(SlideOffset, SlideDuration).SetAs(OnShowTweenSlideParams);
					break;
			}
		}

		public virtual void OnAnimateHide()
		{
			Debug.Log("[<b>OnHide</b>] Animating ME panel <i>" + Panel.gameObject.name + "</i>...");
			// Jumps a running show slide to its end so the two tweens do not move the panel at the
			// same time.
			if (OnShowTweenSlide.IsPlaying())
			{
				OnShowTweenSlide.Complete();
			}
			switch (InitialSlideDirection)
			{
				case InitialSlideDirectionType.UP:
					// Each hide target mirrors the sign of the show target: UP shows at local y
					// +SlideOffset and hides at -SlideOffset.
					OnHideTweenSlide = Panel.DOLocalMoveY(-1f * SlideOffset, SlideDuration).SetAs(OnHideTweenSlideParams);
					break;

				case InitialSlideDirectionType.DOWN:
					OnHideTweenSlide = Panel.DOLocalMoveY(SlideOffset, SlideDuration).SetAs(OnHideTweenSlideParams);
					break;

				case InitialSlideDirectionType.LEFT:
					OnHideTweenSlide = Panel.DOLocalMoveX(SlideOffset, SlideDuration).SetAs(OnHideTweenSlideParams);
					break;

				case InitialSlideDirectionType.RIGHT:
					OnHideTweenSlide = Panel.DOLocalMoveX(-1f * SlideOffset, SlideDuration).SetAs(OnHideTweenSlideParams);
					break;
			}
		}
		#endregion
	}
}
