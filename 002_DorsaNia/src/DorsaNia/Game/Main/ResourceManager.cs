/*
 * Builds and runs the map's resources. During loading, AddResource creates each resource and
 * registers it on every tile its footprint covers. FinalizeAddResource then copies the list into
 * the Resources array, which ShownInit, Destruct, DrawMinimap and the background update all read,
 * so it must run before any of them. AssignResourceGroup then joins nearby resources of the same
 * type into shared ResourceGroup objects. Each frame, Update first runs Die on the queued dying
 * resources and then starts a BackgroundWorker that updates the live resources and collects the
 * shown ones. Draw waits for that worker before drawing the collected list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;

using umw;
using System.Drawing;

namespace DorsaNia.Game.Main
{
    /// <summary>
    /// リソース関係の処理を行うクラスです。
    /// </summary>
    internal class ResourceManager
    {
        #region フィールド

        /// <summary>
        /// 保持している全ての <see cref="Resource"/> を保持しています。
        /// </summary>
        public Resource[] Resources { get; private set; }

        /// <summary>
        /// <see cref="ResourceKind"/> の配列を保持します。
        /// </summary>
        public ResourceKind[] ResourceKinds;

        /// <summary>
        /// Each AddResource stamps a resource with the current value and then increments it.
        /// Starting from 0, resources get 0, 1, 2… in creation order.
        /// </summary>
        public int Check_Count;

        /// <summary>
        /// 参照している <see cref="ScnGame"/> を保持します。
        /// </summary>
        private ScnGame scnGame;

        /// <summary>
        /// リソースの更新を行うワーカーです。
        /// </summary>
        private BackgroundWorker resourceUpdateWorker;

        #endregion

        #region プロパティ

        #endregion

        #region フィールド除く変数

        /// <summary>
        /// 生成した <see cref="Resource"/> リストです。
        /// </summary>
        private List<Resource> resources = new List<Resource>();

        /// <summary>
        /// 描画した <see cref="Resource"/> リストです。
        /// </summary>
        private List<Resource> drawnResources = new List<Resource>();

        /// <summary>
        /// 死亡処理待ちの <see cref="Resource"/> リストです。
        /// </summary>
        private List<Resource> dyingResources = new List<Resource>();

        #endregion

        #region 関数

        /// <summary>
        /// <see cref="ResourceManager"/> のインスタンスを初期化します。
        /// </summary>
        public ResourceManager(ScnGame G)
        {
            this.scnGame = G;
            this.resourceUpdateWorker = new BackgroundWorker();
            // The worker runs UpdateResources on a thread-pool thread, so drawnResources is filled
            // off the calling thread.
            this.resourceUpdateWorker.DoWork += new DoWorkEventHandler(UpdateResources);
        }

        /// <summary>
        /// リソースの種類を設定します。
        /// </summary>
        public void SetKinds(MapMaterial.ResourceKindProprty[] properties)
        {
            // Creates one kind per property in the same order, so ResourceKinds[i] always comes
            // from properties[i].
            this.ResourceKinds = new ResourceKind[properties.Length];
            for (int i = 0; i < this.ResourceKinds.Length; i++)
            {
                this.ResourceKinds[i] = ResourceKind.CreateFromInitialize(properties[i]);
            }
        }

        /// <summary>
        /// Reads Resources, so FinalizeAddResource must have run first. Resources with no kind or
        /// that are already dead are skipped.
        /// </summary>
        public void ShownInit()
        {
            for (int i = 0; i < this.Resources.Length; i++)
            {
                if (this.Resources[i].Kind != null)
                {
                    if (this.Resources[i].Alives)
                    {
                        this.Resources[i].CheckShow();
                    }
                }
            }
        }

        /// <summary>
        /// 指定した座標にリソースを生成します。
        /// </summary>
        public void AddResource(float x, float y, ResourceKind rk)
        {
            #region リソースを生成

            // The third argument is the current list count, which equals the resource's index in
            // both the list and the Resources array after finalizing.
            Resource r = new Resource(2, this.scnGame, this.resources.Count);
            this.resources.Add(r);

            // 各種情報をコピー
            this.Copy(r, rk);

            r.PositionX = x;
            r.PositionY = y;
            Utls.SetonMAP(ref r.MX, ref r.MY, r.PositionX, r.PositionY, r.main.map.MapSize);

            // For size 1, x and y are the center of a 32-pixel tile. For example, x = 80 gives (80
            // − 16) / 32 = 2. Unlike the larger sizes, no bounds check is applied here.
            if (rk.Size == 1)
            {
                int tx = (int)((x - 16) / 32);
                int ty = (int)((y - 16) / 32);

                this.scnGame.Main.map[tx, ty].Resources.Add(r);
            }
            else if (rk.Size == 2)//２×２のリソース
            {
                #region 2x2リソースを地面に配置

                // For size 2, the point is the center of a 2×2 block, so one tile (32) is
                // subtracted to reach the top-left tile. For example, x = 96 gives tile 2, and the
                // block covers tiles 2 and 3. Tiles outside the map are skipped.
                int tx = (int)((x - 32) / 32);
                int ty = (int)((y - 32) / 32);

                for (int j = 0; j <= 1; j++)
                {
                    for (int k = 0; k <= 1; k++)
                    {
                        if (tx + j >= 0 && ty + k >= 0 && 
                            tx + j < this.scnGame.Main.map.MapSize && ty + k < this.scnGame.Main.map.MapSize)
                        {
                            this.scnGame.Main.map[tx + j, ty + k].Resources.Add(r);
                        }
                    }
                }
                #endregion
            }
            else if (rk.Size == 3)//３×３のリソース
            {
                #region 3x3リソースを地面に配置

                // For size 3, half the block (48) is subtracted. For example, x = 112 gives tile
                // 2, covering tiles 2 to 4. The int cast truncates toward zero, so x = 40 yields
                // (−8 / 32) → 0 rather than −1. Sizes other than 1, 2 or 3 are placed on no tile,
                // but the resource is still created and shown.
                int tx = (int)((x - 48) / 32);
                int ty = (int)((y - 48) / 32);

                for (int j = 0; j <= 2; j++)
                {
                    for (int k = 0; k <= 2; k++)
                    {
                        if (tx + j >= 0 && ty + k >= 0 && 
                            tx + j < this.scnGame.Main.map.MapSize && ty + k < this.scnGame.Main.map.MapSize)
                        {
                            this.scnGame.Main.map[tx + j, ty + k].Resources.Add(r);
                        }
                    }
                }
                #endregion
            }
            r.Show();
            r.Position.X = -10000;
            r.Position.Y = -10000;
            r.BeginCol();
            // Stamps the creation counter, as described on Check_Count.
            r.check_shown_count = Check_Count;
            Check_Count++;

            #endregion
        }

        /// <summary>
        /// Queued resources have Die run at the start of the next Update or UpdateAfterGameOver, on
        /// the calling thread.
        /// </summary>
        public void AddDyingResource(Resource r)
        {
            this.dyingResources.Add(r);
        }

        /// <summary>
        /// 引数 <paramref name="rk"/> の設定情報をコピーします。
        /// </summary>
        /// <param name="r">設定情報をコピーしたいリソース。</param>
        /// <param name="rk">コピー元。</param>
        public void Copy(Resource r, ResourceKind rk)
        {
            // Copies the HP value, while Kind is shared by reference with every other resource of
            // that kind.
            r.rHP = rk.rHP;
            r.Kind = rk;
        }

        public void FinalizeAddResource()
        {
            // A snapshot: resources added after this call do not appear in Resources until it is
            // called again.
            this.Resources = resources.ToArray();
        }

        /// <summary>
        /// リソースを更新します。
        /// </summary>
        public void Update(UnitManager um, Civilization[] c)
        {
            // Each queued resource gets Die exactly once, because the queue is cleared right after
            // the loop.
            for (int i = 0; i < this.dyingResources.Count; i++)
            {
                this.dyingResources[i].Die(c);
            }
            this.dyingResources.Clear();

            // RunWorkerAsync throws InvalidOperationException while the worker is busy, so this
            // polls every millisecond until the previous run has finished.
            while (this.resourceUpdateWorker.IsBusy)
            {
                Thread.Sleep(1);
            }

            // Returns immediately. The update finishes in the background, and Draw blocks until it
            // is done.
            this.resourceUpdateWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Performs the same steps as Update: process deaths, wait for the worker, then restart it.
        /// </summary>
        public void UpdateAfterGameOver(UnitManager um, Civilization[] c)
        {
            for (int i = 0; i < this.dyingResources.Count; i++)
            {
                this.dyingResources[i].Die(c);
            }
            this.dyingResources.Clear();

            while (this.resourceUpdateWorker.IsBusy)
            {
                Thread.Sleep(1);
            }
            this.resourceUpdateWorker.RunWorkerAsync();
        }

        /// <summary>
        /// このクラスの変数を内容を開放します。
        /// </summary>
        public void Destruct()
        {
            // Walks Resources, so this depends on FinalizeAddResource having run.
            foreach (Resource r in this.Resources)
            {
                r.Destruct();
            }
        }

        /// <summary>
        /// リソースをミニマップに表示
        /// </summary>
        public void DrawMinimap()
        {
            // Checks Alives directly and does not wait for the background worker, unlike Draw.
            foreach (Resource r in Resources)
            {
                if (r.Alives)
                {
                    r.DrawMinimap();
                }
            }
        }

        /// <summary>
        /// リソースを描画します。
        /// </summary>
        public void Draw()
        {
            // Waiting here keeps Draw from reading drawnResources while UpdateResources is
            // clearing and refilling it.
            while (this.resourceUpdateWorker.IsBusy)
            {
                Thread.Sleep(1);
            }

            for (int i = 0; i < this.drawnResources.Count; i++)
            {
                this.drawnResources[i].Draw();
            }
        }

        /// <summary>
        /// リソースの更新を行います。
        /// </summary>
        private void UpdateResources(object sender, DoWorkEventArgs e)
        {
            // An adapter that lets the DoWork event call the parameterless update.
            this.UpdateResources();
        }

        /// <summary>
        /// リソースの更新を行います。
        /// </summary>
        private void UpdateResources()
        {
            // The list is rebuilt on every run, so only resources shown after the latest update
            // get drawn.
            this.drawnResources.Clear();

            foreach (Resource r in Resources)
            {
                if (r.Alives)
                {
                    r.UpdateThis();
                    // IsShown is read after UpdateThis has run for this frame. Dead resources are
                    // neither updated nor drawn.
                    if (r.IsShown)
                    {
                        this.drawnResources.Add(r);
                    }
                }
            }
        }

        /// <summary>
        /// Scans tiles row by row. Every offset points either to an earlier row or to an earlier
        /// column of the same row, so any resource found there already has a group, which is why a
        /// null group throws. For example, suppose B at (3,0) forms G2 and A at (0,1) forms G1. C
        /// at (2,1) then joins G2 through offset (1,−1) and pulls A into G2 through (−2,0).
        /// </summary>
        public void AssignResourceGroup(Map map)
        {
            Point2D[] points = { 
                            new Point2D(-1, -1),
                            new Point2D(0, -1),
                            new Point2D(1, -1),
                            new Point2D(-1, 0),
                            new Point2D(-2, 0),
                            new Point2D(0, -2),
                        };

            for (int y = 0; y < map.MapSize; y++)
            {
                for (int x = 0; x < map.MapSize; x++)
                {
                    foreach (var r1 in map[x, y].Resources)
                    {
                        // A resource that covers several tiles is grouped on its first tile and
                        // skipped on the rest.
                        if (r1.Group != null)
                        {
                            continue;
                        }

                        foreach (var point in points)
                        {
                            int x2 = x + point.X;
                            int y2 = y + point.Y;
                            if (x2 < 0 || x2 >= map.MapSize ||
                                y2 < 0 || y2 >= map.MapSize)
                            {
                                continue;
                            }

                            foreach (var r2 in map[x2, y2].Resources)
                            {
                                if (r1.Kind.type != r2.Kind.type)
                                {
                                    continue;
                                }
                                else if (r2.Group == null)
                                {
                                    throw new Exception("リソースグループ割り当て失敗");
                                }

                                if (r1.Group == null)
                                {
                                    r1.Group = r2.Group;
                                    r1.Group.Add(r1);
                                }
                                else if (r1.Group != r2.Group)
                                {
                                    // Merges by moving every member of r2's group into r1's group.
                                    // The enumerated set belongs to r2's old group, so reassigning
                                    // item.Group does not disturb the loop.
                                    foreach (var item in r2.Group.Resources)
                                    {
                                        item.Group = r1.Group;
                                        r1.Group.Add(item);
                                    }
                                }
                            }
                        }

                        // A resource with no same-type neighbour at these offsets starts a new
                        // group of its own.
                        if (r1.Group == null)
                        {
                            r1.Group = new ResourceGroup();
                            r1.Group.Add(r1);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
