/*
 * Holds the mouse state copied from an input snapshot on each Update: button states, double
 * clicks, position and wheel.
 */
using umw;

namespace DorsaNia.Game.User {
    public class UserMouse {
        /// <summary>ダブルクリック？Leftのみ</summary>
        public bool DoubleClickedLeft { get; private set; }
        /// <summary>ダブルクリック？</summary>
        public bool DoubleClickedRight { get; private set; }



        /// <summary>押された瞬間か？</summary>
        public MouseState LeftState { get; private set; }
        /// <summary>マウス位置</summary>
        public Point2D Position { get; set; }
        /// <summary>左クリックを押した瞬間の位置</summary>
        public Point2D PushLeftPosition { get; private set; }
        /// <summary>押された瞬間か？</summary>
        public MouseState RightState { get; private set; }
        /// <summary>装置を回転した値</summary>
        public float WheelRotate { get; private set; }
        /// <summary>押された瞬間か？</summary>
        public MouseState WheelState { get; private set; }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="input"></param>
        /// <param name="time"></param>
        public void Update(AsyncInput.InputData input, int time) {

            // インプットから
            this.DoubleClickedLeft = input.DoubleClickedLeft;
            this.LeftState = input.MouseLeftState;
            // Position is publicly settable, but each Update overwrites it with the snapshot
            // value.
            this.Position = input.MousePosition;
            // PushLeftPosition changes only on the frame the left button is pressed, so it keeps
            // the last press point while dragging.
            if (this.LeftState == MouseState.Push) this.PushLeftPosition = this.Position;
            this.RightState = input.MouseRightState;
            // Wheel rotation is read from Mouse directly, not from the snapshot, and only when
            // time is 0; any other time reports 0.
            if (time == 0) {
                this.WheelRotate = Mouse.WheelRotate;
            } else {
                this.WheelRotate = 0f;
            }
            this.WheelState = input.MouseWheelState;
        }
    }
}
