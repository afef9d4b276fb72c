/*
 * Adds pinch-to-zoom and drag-to-pan to the layout's first child. OnTouch tracks the gesture mode
 * and feeds each event to a ScaleGestureDetector, whose OnScale updates the shared scale; OnTouch
 * then clamps the pan offset and applies scale and translation to the child. Offsets carry across
 * drags through prevDx and prevDy.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Android.Views.ScaleGestureDetector;

namespace BearingChecker.Droid.Widgets
{
    public class ZoomableRelativeLayout : RelativeLayout, View.IOnTouchListener, IOnScaleGestureListener
    {

        //https://stackoverflow.com/questions/51344461/android-implementing-pinch-to-zoom

        private enum Mode
        {
            NONE,
            DRAG,
            ZOOM
        }

        /// <summary>
        /// NONE until a finger goes down on zoomed content, ZOOM while a second finger is down,
        /// otherwise DRAG.
        /// </summary>
        private Mode mode = Mode.NONE;
        private static readonly float MIN_ZOOM = 1f;
        private static readonly float MAX_ZOOM = 4f;

        private float scale = 1f;
        private float lastScaleFactor = 0;
        /// <summary>
        /// Finger position minus the previous offset, so a new drag continues from the last offset
        /// rather than starting again from 0.
        /// </summary>
        private float startX;
        private float startY;
        private float dx;
        private float dy;
        private float prevDx;
        private float prevDy;

        private ScaleGestureDetector _scaleDetector;

        public ZoomableRelativeLayout(Context context) : base(context)
        {
            Init(context);
        }

        public ZoomableRelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context);
        }

        public ZoomableRelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init(context);
        }

        private void Init(Context context)
        {
            _scaleDetector = new ScaleGestureDetector(context, this);
            SetOnTouchListener(this);
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            MotionEventActions action = e.Action & MotionEventActions.Mask;
            switch (action)
            {
                case MotionEventActions.Down:
                    // At scale 1 a single finger starts no drag, because there is nothing to pan.
                    if (scale > MIN_ZOOM)
                    {
                        mode = Mode.DRAG;
                        startX = e.GetX() - prevDx;
                        startY = e.GetY() - prevDy;
                    }
                    break;
                case MotionEventActions.Move:
                    if (mode == Mode.DRAG)
                    {
                        dx = e.GetX() - startX;
                        dy = e.GetY() - startY;
                    }
                    break;
                case MotionEventActions.PointerDown:
                    mode = Mode.ZOOM;
                    break;
                case MotionEventActions.PointerUp:
                    mode = Mode.DRAG;
                    break;
                case MotionEventActions.Up:
                    mode = Mode.NONE;
                    prevDx = dx;
                    prevDy = dy;
                    break;
            }

            // Runs after the mode update and before clamping, so this event's scale change is
            // already used in the limits below.
            _scaleDetector.OnTouchEvent(e);

            // && binds before ||, and scale never drops below MIN_ZOOM, so any DRAG or ZOOM state
            // applies; meanwhile the parent is asked not to intercept the touch events.
            if (mode == Mode.DRAG && scale >= MIN_ZOOM || mode == Mode.ZOOM)
            {
                Parent.RequestDisallowInterceptTouchEvent(true);
                // At the default centre pivot the scaled child overhangs each edge by size *
                // (scale - 1) / 2, which is the clamp limit. Example: width 400 at scale 2 gives
                // 200, and at scale 1 it gives 0.
                var maxDx = (GetChild().Width - (GetChild().Width / scale)) / 2 * scale;
                var maxDy = (GetChild().Height - (GetChild().Height / scale)) / 2 * scale;
                dx = Math.Min(Math.Max(dx, -maxDx), maxDx);
                dy = Math.Min(Math.Max(dy, -maxDy), maxDy);

                applyScaleAndTranslation();
            }

            return true;
        }

        public bool OnScale(ScaleGestureDetector detector)
        {
            float scaleFactor = _scaleDetector.ScaleFactor;

            // A factor is applied only if its sign matches the last one; otherwise it is dropped
            // and the history reset. Example: scale 3.5 times 1.2 is 4.2, which is clamped to 4.
            if (lastScaleFactor == 0 || (Math.Sign(scaleFactor) == Math.Sign(lastScaleFactor)))
            {
                scale *= scaleFactor;
                scale = Math.Max(MIN_ZOOM, Math.Min(scale, MAX_ZOOM));
                lastScaleFactor = scaleFactor;
            }
            else
            {
                lastScaleFactor = 0;
            }
            return true;
        }

        public bool OnScaleBegin(ScaleGestureDetector detector)
        {
            return true;
        }

        public void OnScaleEnd(ScaleGestureDetector detector)
        {

        }

        private void applyScaleAndTranslation()
        {
            GetChild().ScaleX = scale;
            GetChild().ScaleY = scale;
            GetChild().TranslationX = dx;
            GetChild().TranslationY = dy;
        }

        /// <summary>
        /// Assumes at least one child; only the first child is transformed.
        /// </summary>
        private View GetChild()
        {
            return GetChildAt(0);
        }
    }
}
