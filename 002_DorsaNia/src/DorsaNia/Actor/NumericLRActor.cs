/*
 * A sprite that shows one texture from a list chosen by index, with two ButtonActors laid over it
 * that step the index left and right with wrap-around. The displayed index is m_NowValue unless
 * SetEvents registers a getter, in which case the getter decides. Regist must be called to add the
 * sprite and both buttons to a scene. DoHide and DoShow switch visibility and input for all three
 * together.
 */
using System;
using System.Collections.Generic;
using umw;

namespace DorsaNia.Scene
{
    /// <summary>
    /// 左右ボタンを持つ画像表示用クラス（NumericLRTextActor の画像版）
    /// </summary>
    class NumericLRActor : Actor2DSprite
    {
        public List<Texture>    m_ValueList;     //選択肢一覧
        /// <summary>
        /// Indices 0 and 1 are the left button's normal and selected images, and 2 and 3 are the
        /// right button's.
        /// </summary>
        public List<Texture>    m_BtnTextureList;//ボタン画像(通常、選択時「左右」の４枚)
        public int              m_NowValue;      //現在選択値

        // 左右ボタン
        public ButtonActor      LeftActor    { get; private set; }
        public ButtonActor      RightActor   { get; private set; }

        public int              m_MinValue;  //インデックス最小値
        public int              m_MaxValue;  //インデックス最大値

        /// <summary>
        /// values needs at least one texture, because index 0 is used, and BtnTextures needs four.
        /// </summary>
        public NumericLRActor( List<Texture> values, List<Texture> BtnTextures, Vector2D pos, int mergin, int drawingPriority )
        {
            m_ValueList = values;
            m_BtnTextureList = BtnTextures;
            m_NowValue = 0;
            m_MinValue = 0;
            // With 5 textures the index range is 0 to 4.
            m_MaxValue = m_ValueList.Count-1;

            // 画像の左上が pos
            Texture = m_ValueList[0];
            Position.X = pos.X;
            Position.Y = pos.Y;
            DrawingPriority = drawingPriority;
            CenterPosition = CenterPosition.UpperLeft;

            // MEMO:ボタンは画像の左右の端(mergin だけ内側)、縦の中央に重ねる
            float btnY = pos.Y + (Texture.Size.Y - m_BtnTextureList[0].Size.Y) / 2f;

            // 左
            LeftActor = new ButtonActor(m_BtnTextureList[0], m_BtnTextureList[1]);
            LeftActor.DrawingPriority = drawingPriority + 1;
            LeftActor.Position.X = pos.X + mergin;
            LeftActor.Position.Y = btnY;
            LeftActor.CenterPosition = CenterPosition.UpperLeft;
            LeftActor.MouseDown += () =>
            {
                // Stepping left from 0 wraps to m_MaxValue.
                m_NowValue = m_NowValue - 1 < m_MinValue ? m_MaxValue : m_NowValue - 1;
            };

            //右
            RightActor = new ButtonActor(m_BtnTextureList[2], m_BtnTextureList[3]);
            RightActor.DrawingPriority = drawingPriority + 1;
            // Keeps the right button's right edge mergin inside the image. With pos.X 100, width
            // 200, mergin 8 and a 24-wide button, X is 268.
            RightActor.Position.X = pos.X + Texture.Size.X - mergin - m_BtnTextureList[2].Size.X;
            RightActor.Position.Y = btnY;
            RightActor.CenterPosition = CenterPosition.UpperLeft;
            RightActor.MouseDown += () =>
            {
                // Stepping right from m_MaxValue wraps back to m_MinValue.
                m_NowValue = m_NowValue + 1 > m_MaxValue ? m_MinValue : m_NowValue + 1;
            };
        }

        Func<int> m_get_value;

        /// <summary>
        /// 表示する値を返す（取得関数が登録されていればその戻り値）
        /// </summary>
        public int GetValue()
        {
            int ret = m_NowValue;
            // With a getter, clicks still change m_NowValue, but the getter's result is what is
            // shown. It must therefore stay inside the texture list's range, or the list indexer
            // in OnUpdate throws.
            if (m_get_value != null) ret = m_get_value();
            return ret;
        }

        public void SetEvents(Action click_left_button, Action click_right_button, Func<int> get_value)
        {
            m_get_value = get_value;
            // These handlers are added alongside the wrap handlers from the constructor, so a
            // click also changes m_NowValue.
            LeftActor.MouseDown += click_left_button;
            RightActor.MouseDown += click_right_button;
        }

        public override void OnUpdate()
        {
            // While hidden, the texture is not refreshed and keeps the last one shown.
            if (IsShown)
            {
                Texture = m_ValueList[GetValue()];
            }
        }

        // ボタン表示
        public void DoHide(int val)
        {
            // Disabling the buttons as well as hiding them keeps hidden buttons from taking
            // clicks.
            IsShown = false;
            LeftActor.IsShown = false;
            RightActor.IsShown = false;
            LeftActor.Enabled = false;
            RightActor.Enabled = false;
        }
        public void DoShow(int val)
        {
            IsShown = true;
            LeftActor.IsShown = true;
            RightActor.IsShown = true;
            LeftActor.Enabled = true;
            RightActor.Enabled = true;
        }

        public void Regist(Scene2D scene)
        {
            scene.AddActor(this);
            scene.AddActor(LeftActor);
            scene.AddActor(RightActor);
        }
    }
}
