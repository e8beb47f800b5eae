/*
 * Reduces an image to a few colours by k-means clustering. ColorCompression copies the source
 * pixels into a 100x100 working texture and seeds random centroids. It then loops: each pixel goes
 * to its nearest centroid, and each centroid moves to the mean of its pixels. The loop stops when
 * no centroid moved, and each pixel is painted with its centroid colour. ColorCompression must
 * allocate bit_map1, centroid, buffer and map before randinit, ClusterCheck or ColorDistance are
 * used.
 */
using System;
using UnityEngine;
using Cross;

public partial class StageCreateManager : MonoBehaviour
{
    /// <summary>
    /// The working copy is fixed at 100x100, which matches the size CaptchaScreen scales its
    /// capture to before it is compressed here.
    /// </summary>
    private Texture2D bit_map1;

    private Color[] centroid;//クラスタ色格納ワーク
    private Color[] buffer;//クラスタ色格納ワーク
    /// <summary>
    /// Holds the cluster index of every pixel of the working texture. Being static, it keeps the
    /// last run's assignment after ColorCompression returns.
    /// </summary>
    public static int[,] map;

    /// <summary>
    /// Replaced by the cluster argument on each ColorCompression call; ColorCompression2 passes
    /// this field back in, so its value carries over.
    /// </summary>
    private int CLUSTER_SIZE = 7;//圧縮色数設定--(赤,緑,青-3,灰-8になる)

    /// <summary>
    /// クラスタリング初期設定
    /// </summary>
    private void randinit()
    {
        for (int i = 0; i < CLUSTER_SIZE; i++)
        {
            centroid[i] = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
        }
    }

    /// <summary>
    /// クラスタリング補正停止判定
    /// </summary>
    /// <returns></returns>
    private bool ClusterCheck()
    {
        // Counts how many centroids equal the copy taken in buffer before the last update.
        int cluster_end = 0;
        bool loop_end = false;
        for (int i = 0; i < CLUSTER_SIZE; i++)
        {
            if (centroid[i] == buffer[i])
            {
                cluster_end++;
            }
        }
        // True only when every centroid is unchanged. On the first call buffer still holds default
        // colours with alpha 0, while the seeds have alpha 1, so the loop always runs at least
        // once.
        if (cluster_end == CLUSTER_SIZE)
        {
            loop_end = true;
        }

        return loop_end;
    }

    /// <summary>
    /// 距離を返す
    /// </summary>
    /// <param name="p"></param>
    /// <param name="clusterColor"></param>
    /// <returns></returns>
    private double ColorDistance(Point p, Color clusterColor)
    {
        // Channels are scaled to 0–255, so the largest possible distance is about 441.7 (255 times
        // the square root of 3).
        double r = bit_map1.GetPixel(p.x, p.y).r * 255 - clusterColor.r * 255;
        double g = bit_map1.GetPixel(p.x, p.y).g * 255 - clusterColor.g * 255;
        double b = bit_map1.GetPixel(p.x, p.y).b * 255 - clusterColor.b * 255;

        return Math.Sqrt(r * r + g * g + b * b);
    }

    /// <summary>
    /// 圧縮演算色変換処理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="cluster"></param>
    /// <returns></returns>
    public Texture2D ColorCompression(Texture2D sender, int cluster)
    {
        Color[] colors = sender.GetPixels();

        // Texture2Dの作成
        bit_map1 = new Texture2D(100, 100);
        bit_map1.SetPixels(colors);

        CLUSTER_SIZE = cluster;
        centroid = new Color[CLUSTER_SIZE];
        buffer = new Color[CLUSTER_SIZE];
        map = new int[bit_map1.width, bit_map1.height];

        Array.Resize(ref centroid, CLUSTER_SIZE);
        Array.Resize(ref buffer, CLUSTER_SIZE);

        randinit();

        //クラスタリングループ
        while (ClusterCheck() == false) 
        {
            //各ピクセルを最適クラスタへ振り分け
            for (int i = 0; i < bit_map1.width; i++)
            {
                for (int j = 0; j < bit_map1.height; j++)
                {
                    // 2000 is above any reachable distance, so cluster 0 always becomes the first
                    // candidate.
                    double d = 2000;
                    double MinDistance = 2000;
                    Point p = new Point(i, j);

                    int nearestCluster = 0;
                    // Only a strictly smaller distance replaces the current best, so ties go to
                    // the lower cluster index.
                    for (int c = 0; c < CLUSTER_SIZE; c++)
                    {
                        //対象ピクセルと各クラスタとの色距離を算出
                        d = ColorDistance(p, centroid[c]);
                        //距離が最小の場合クラスタを更新
                        if (MinDistance > d)
                        {
                            MinDistance = d;
                            nearestCluster = c;
                        }
                    }
                    map[i, j] = nearestCluster;
                }
            }

            // Per-cluster channel sums and pixel counts, rebuilt on each pass from the new
            // assignment.
            float[] rtotal = new float[CLUSTER_SIZE];
            float[] gtotal = new float[CLUSTER_SIZE];
            float[] btotal = new float[CLUSTER_SIZE];
            int[] ntotal = new int[CLUSTER_SIZE];
            for (int i = 0; i < bit_map1.width; i++)
            {
                for (int j = 0; j < bit_map1.height; j++)
                {
                    rtotal[map[i, j]] += bit_map1.GetPixel(i, j).r;
                    gtotal[map[i, j]] += bit_map1.GetPixel(i, j).g;
                    btotal[map[i, j]] += bit_map1.GetPixel(i, j).b;
                    ntotal[map[i, j]]++;
                }
            }

            // 各クラスタに属するピクセル値の平均値から重み付けを行い新たなクラスタの中心値を生成
            for (int c = 0; c < CLUSTER_SIZE; c++)
            {
                // Saves the old centroid for ClusterCheck. A cluster with no pixels keeps its
                // centroid, so it counts as settled.
                buffer[c] = new Color(centroid[c].r, centroid[c].g, centroid[c].b);
                if (ntotal[c] == 0)
                {
                    continue;
                }
                // Mean colour of the cluster; e.g. two pixels with red 0.2 and 0.6 give red 0.4.
                centroid[c] = new Color(rtotal[c] / ntotal[c], gtotal[c] / ntotal[c], btotal[c] / ntotal[c]);
            }
        }

        //クラスタリング折れる召したので色当てはめ
        for (int i = 0; i < bit_map1.width; i++)
        {
            for (int j = 0; j < bit_map1.height; j++)
            {
                bit_map1.SetPixel(i, j, centroid[map[i, j]]);
            }
        }

        return bit_map1;
    }
}
