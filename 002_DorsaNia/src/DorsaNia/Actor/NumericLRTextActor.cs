/*
 * Builds a selector widget: a centred text actor flanked by a left and a right ButtonActor, which
 * cycles an index over a list of strings. The constructor places both buttons using the first
 * texture's size and the mergin gap. It wires each button's MouseDown to step m_NowValue, wrapping
 * between m_MinValue and m_MaxValue. SetEvents can add more click handlers and a value getter;
 * once a getter is set, OnUpdate and GetValue use its result instead of m_NowValue. The buttons
 * are separate actors, so Regist adds all three to a scene.
 */
using System;
using System.Collections.Generic;
using umw;

namespace DorsaNia.Scene
{
    /// <summary>
    /// 左右ボタンを持つテキスト表示用クラス
    /// </summary>
    class NumericLRTextActor : Actor2DText
    {
        public List<string>     m_NumList;       //選択肢一覧
        /// <summary>
        /// Indices 0 and 1 are the left button's two images and 2 and 3 are the right button's,
        /// passed in that order to each ButtonActor. The constructor reads all four, so the list
        /// needs at least four entries.
        /// </summary>
        public List<Texture>    m_BtnTextureList;//ボタン画像(通常、選択時「左右」の４枚)
        public int              m_NowValue;      //現在選択値

        // 左右ボタン
        public ButtonActor      LeftActor    { get; private set; }
        public ButtonActor      RightActor   { get; private set; }

        public int              m_MinValue;  //インデックス最小値
        public int              m_MaxValue;  //インデックス最大値
        public int              MerginX;     //文字列間隔

        public NumericLRTextActor( int drawingPriority, byte priority, Vector2D pos, int mergin, List<string> nums, List<Texture> BtnTextures )
        {
            m_NumList = nums;
            m_BtnTextureList = BtnTextures;
            m_NowValue = 0;
            m_MinValue = 0;
            // Upper bound of the wrap range: with three strings it is 2, so the valid indices are
            // 0 to 2.
            m_MaxValue = m_NumList.Count-1;

            // MEMO:ボタン画像はテキストより高くあるべきだしそうなるはず
            Position.X = pos.X + m_BtnTextureList[0].Size.X+mergin/2f;
            Position.Y = pos.Y + m_BtnTextureList[0].Size.Y/2f - 1;
            Priority = priority;
            DrawingPriority = drawingPriority;
            Font = DorsaNia.CommonResource.Font;
            CenterPosition = CenterPosition.CENTER;
            MerginX = mergin;

            // 左
            LeftActor = new ButtonActor(m_BtnTextureList[0], m_BtnTextureList[1]);
            LeftActor.Priority = priority;
            LeftActor.DrawingPriority = drawingPriority;
            LeftActor.Position.X = pos.X;
            LeftActor.Position.Y = pos.Y;
            LeftActor.CenterPosition = CenterPosition.LEFT_UP;
            LeftActor.MouseDown += () => 
            {
                // Stepping left from the minimum wraps to the maximum: with three entries, 0 goes
                // to 2.
                if (m_NowValue-1 < m_MinValue )
                {
                    m_NowValue = m_MaxValue;
                }
                else
                { 
                    m_NowValue--;
                }
            };

            //右
            RightActor = new ButtonActor(m_BtnTextureList[2], m_BtnTextureList[3]);
            RightActor.Priority = priority;
            RightActor.DrawingPriority = drawingPriority;
            // The right button starts after the left button's width plus the whole gap, which
            // leaves the text centred between the two buttons.
            RightActor.Position.X = pos.X + m_BtnTextureList[0].Size.X + mergin;
            RightActor.Position.Y = pos.Y;
            RightActor.CenterPosition = CenterPosition.LEFT_UP;
            RightActor.MouseDown += () => 
            {
                // Stepping right past the maximum wraps to the minimum: with three entries, 2 goes
                // to 0.
                if (m_NowValue+1 > m_MaxValue)
                {
                    m_NowValue = m_MinValue;
                }
                else
                { 
                    m_NowValue++;
                }
            };
        }

        // 大きさ
        public int Width
        {
            // Total width is the left width plus the gap plus the right width; for example 32 + 80
            // + 32 = 144.
            get
            {
                // 左右のボタン＋真ん中の間隔
                return m_BtnTextureList[0].Size.X + MerginX + m_BtnTextureList[2].Size.X;
            }
        }
        public int Height
        {
            get
            {
                // 左右ボタンの高さ
                return m_BtnTextureList[0].Size.Y;
            }
        }



        /// <summary>
        /// These are set by SetEvents. When m_get_value is set, it replaces m_NowValue as the index
        /// that is displayed and returned.
        /// </summary>
        Action m_click_left_button;
        Action m_click_right_button;
        Func<int> m_get_value;

        /// <summary>
        /// 表示する値を返す（取得関数が登録されていればその戻り値）
        /// </summary>
        public int GetValue()
        {
            int ret = m_NowValue;
            if (m_get_value != null) ret = (int)m_get_value();
            return ret;
        }

        /// <summary>
        /// The actions are added to MouseDown beside the built-in wrap handlers, so both run on
        /// each click. Calling SetEvents again adds more handlers and does not remove the earlier
        /// ones.
        /// </summary>
        public void SetEvents(Action click_left_button, Action click_right_button, Func<int> get_value)
        {
            m_click_left_button = click_left_button;
            m_click_right_button = click_right_button;
            m_get_value = get_value;
            LeftActor.MouseDown += m_click_left_button;
            RightActor.MouseDown += m_click_right_button;
        }

        public override void OnUpdate()
        {
            if (IsShown)
            {
                // The text is refreshed only while shown. The index from the getter or from
                // m_NowValue must lie inside m_NumList, or the list indexer throws.
                int val = m_NowValue;
                if (m_get_value != null) val = (int)m_get_value();
                Text = m_NumList[val];
            }
        }

        // 表示文字位置
        public int GetNowTextPosX()
        {
            // Estimates the text width at 30 units per character and returns half of the space
            // left in the gap. For example, 2 characters with MerginX 80 give (80 - 60) / 2 = 10;
            // a negative result means the text is wider than the gap.
            int stlen = m_NumList[m_NowValue].Length * 30;
            int offset = (MerginX - stlen) / 2;
            return offset;
        }

        // 左右クリック
        public void ClickEnable()
        {
            LeftActor.Enabled = true;
            RightActor.Enabled = true;
        }
        public void ClickDisable()
        {
            LeftActor.Enabled = false;
            RightActor.Enabled = false;
        }

        // ボタン表示
        public void DoButtonHide(int val)
        {
            // Hiding also disables both buttons, so a hidden selector can't change its value.
            IsShown = false;
            LeftActor.IsShown = false;
            RightActor.IsShown = false;

            ClickDisable();

        }
        public void DoButtonShow(int val)
        {
            IsShown = true;
            LeftActor.IsShown = true;
            RightActor.IsShown = true;

            ClickEnable();
        }

        /// <summary>
        /// The buttons are not children of this actor, so each of them must be added separately to
        /// be drawn and receive input.
        /// </summary>
        public void Regist(Scene2D scene)
        {
            scene.AddActor(this);
            scene.AddActor(LeftActor);
            scene.AddActor(RightActor);
        }
    }
}
