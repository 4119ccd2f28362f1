/*
 * Finds a grid path by best-first search. Candidate paths sit in a list sorted by ascending score,
 * and the cheapest one is expanded through GridManager's neighbours. Each new path's score adds
 * the neighbour's weight times its distance to the goal. The search state is rebuilt on every
 * GetResult call. If the goal is never reached, because the list empties or the expansion limit is
 * hit, the path whose end came closest to the goal is returned instead.
 */
using System;
using UniRx;
using System.Collections.Generic;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using UnityEngine;

namespace Selririx.Pocoran.Common {
  
  public class ANodeLogic{

    private List<ScoredPath> scoredPathEntry;

    private HashSet<IsometricPosition> visitedPositionCache;

    public Queue<IsometricPosition> GetResult(GridManager gridManager, IsometricPosition startPos, IsometricPosition goalPos, int pathLimit = 0) {

      scoredPathEntry = new List<ScoredPath>();

      // Positions are marked visited when first queued, so each cell is reached only by the first
      // path that touches it.
      visitedPositionCache = new HashSet<IsometricPosition>();
      visitedPositionCache.Add(startPos);

      // 最初のスコア用点
      List<IsometricPosition> path = new List<IsometricPosition>();
      path.Add(startPos);
      ScoredPath firstScoredPath = new ScoredPath(0, path);
      scoredPathEntry.Add(firstScoredPath);

      // 1パス分　見つけた最大のパス
      ScoredPath endScoredPath = null;

      // 追加した場所
      List<IsometricPosition> addPosition = path;
      int pathCount = 0;

      while (scoredPathEntry.Count > 0) {

        endScoredPath = scoredPathEntry[0];
        scoredPathEntry.RemoveAt(0);

        IsometricPosition refPosition = endScoredPath.path[endScoredPath.path.Count - 1];

        // Only x and y are compared to detect the goal. The returned queue starts with startPos.
        if (refPosition.x == goalPos.x && refPosition.y == goalPos.y) {
          return new Queue<IsometricPosition>(endScoredPath.path);
        }

        // 目標から離れたらその点から　追加点を模索　目標との距離が近づいてるなら前回　の追加点から模索
        IsometricPosition mostForwardPosition = addPosition[addPosition.Count - 1];

        // The fallback moves to the popped path when that path's end is as close to the goal as
        // the fallback's end, or closer.
        if ((goalPos - mostForwardPosition).Distance >= (goalPos - refPosition).Distance) {//最遠点から目的地まで距離と現在位置から目的地と比較
          addPosition = endScoredPath.path;
        }

        List<Tuple<IsometricPosition, float>> aroundPositions = gridManager.GetAroundPositionForALogic(refPosition, 1);

        // 周囲 
        foreach (Tuple<IsometricPosition, float> position in aroundPositions) {

          // 通過してたら飛ばす
          if (visitedPositionCache.Contains(position.Item1)) {
            continue;
          }
          visitedPositionCache.Add(position.Item1);

          List<IsometricPosition> newScore = new List<IsometricPosition>(endScoredPath.path);
          newScore.Add(position.Item1);
          // スコアを計算し挿入
          float score = endScoredPath.score + GetScore(position.Item1, goalPos) * position.Item2;
          Insert(score, newScore);
        }

        // 探索回数の上限チェック
        if (pathLimit > 0) {
          pathCount++;
          if (pathCount >= pathLimit) {
            break;
          }
        }

      }

      return new Queue<IsometricPosition>(addPosition);

    }

    /// <summary>
    /// スコアを計算する
    /// </summary>
    /// <param name="current"></param>
    /// <param name="goal"></param>
    /// <returns></returns>
    private int GetScore(IsometricPosition current, IsometricPosition goal) {
      int xDiff = Mathf.Abs(goal.x - current.x);
      int yDiff = Mathf.Abs(goal.y - current.y);
      // This is the Chebyshev distance. From (2,5) to (6,3) the differences are 4 and 2, giving 4.
      return xDiff <= yDiff ? yDiff : xDiff;
    }

    /// <summary>
    /// スコア挿入
    /// </summary>
    /// <param name="score"></param>
    /// <param name="path"></param>
    private void Insert(float score, List<IsometricPosition> path) {

      for (int i = 0; i < scoredPathEntry.Count; i++) {

        ScoredPath scoreIterator = scoredPathEntry[i];

        // New entries go before any entry with an equal score, so among ties the newest is
        // expanded first.
        if (scoreIterator.score >= score) {
          ScoredPath newScoredPath = new ScoredPath(score, path);
          scoredPathEntry.Insert(i, newScoredPath);
          return;
        }
      }

      scoredPathEntry.Add(new ScoredPath(score, path));  // 無ければ後ろに追加する
    }

    class ScoredPath {

      public float score;

      public List<IsometricPosition> path;


      public ScoredPath(float score, List<IsometricPosition> path) {

        this.score = score;
        this.path = path;

      }
    }


  }
}
