/*
 * Plays a stage whose map and tile files come from the constructor arguments, using no script
 * beyond an endless per-frame loop. Pressing R queues a new instance with the same two paths and
 * vanishes the current one, which restarts the stage.
 */
using System.Collections.Generic;
using System.Collections;
using DorsaNia.Game.Main;
using DorsaNia.Game.User;
using umw;
using DorsaNia.Scene;

namespace DorsaNia.Game
{
    class ScnSimulation : ScnGameStory
    {
        string stagePath;
        string mapPath;

        public ScnSimulation(string stagePath, string mapPath)
        {
            this.stagePath = stagePath;
            this.mapPath = mapPath;
        }
        
        public override void OnFirstSync()
        {
            base.OnFirstSync();
        }

        protected override Story CreateInitializeStoryParamater()
        {
            var para = new Story();
            
            para.LoadMap(stagePath);
            para.LoadTiles(mapPath);

            return para;
        }

        protected override IEnumerable GetUpdateMethod()
        {
            while (true)
            {

                if (Keyborad.GetState(KeyCode.R) == KeyState.Down)
                {
                    // The replacement scene is added before this one vanishes and is given the
                    // same paths, so the restart reloads identical files.
                    Core.AddScene(new ScnSimulation(stagePath, mapPath));
                    BeVanished();
                }
                yield return null;//そのフレームの処理終了
            }
        }
    }
}
