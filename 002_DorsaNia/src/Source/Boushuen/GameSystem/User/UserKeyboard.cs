/*
 * Keeps a per-frame copy of every key's state and double-click flag, taken from an input snapshot
 * by Update and read back by KeyCode.
 */
using System;
using System.Collections.Generic;
using umw;

namespace DorsaNia.Game.User {
    public class UserKeyboard {
        /// <summary>各キーの値</summary>
        private Dictionary<int, KeyState> keystate;
        private Dictionary<int, bool> doubleclick;

        public UserKeyboard() {
            this.keystate = new Dictionary<int, KeyState>();
            this.doubleclick = new Dictionary<int, bool>();

            // Every KeyCode value gets an entry up front, so the lookups in Update and in the
            // getters always find their key.
            Array arrayCrvStyle = Enum.GetValues(typeof(KeyCode));
            foreach (int value in arrayCrvStyle) {
                this.keystate.Add(value, KeyState.None);
                this.doubleclick.Add(value, false);
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="input"></param>
        public void Update(AsyncInput.InputData input) {

            Array arrayCrvStyle = Enum.GetValues(typeof(KeyCode));
            foreach (int value in arrayCrvStyle) {
                this.keystate[value] = input.KeyStates[value];
                // A released key never reports a double click, whatever the input says.
                if(this.keystate[value] == KeyState.None) {
                    this.doubleclick[value] = false;
                } else {
                    this.doubleclick[value] = input.KeyDoubleClicked[value];
                }
            }
        }

        /// <summary>ダブルクリック？</summary>
        public bool DoubleClicked(KeyCode keyCode) {
            return this.doubleclick[(int)keyCode];
        }

        public KeyState GetState(KeyCode keyCode) {
            // Returns the state copied by the last Update, or None until Update has run.
            return this.keystate[(int)keyCode];
        }
    }
}
