/*
 * ExecuteSync sends an RPC through the player's photonView to all clients, including the sender.
 * Each client loads the command by bundle id and runs it on this player. Only the latest command
 * is tracked. A new one first notifies the running one through OnOtherExecute, and a completion
 * clears current only when current is still that same command.
 */
using System;
using UnityEngine;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// プレーヤーのジェスチャーを全員の画面で実行する
    /// </summary>
    [RequireComponent(typeof(OutingPlayerController))]
    public class GestureExecutor : CustomMonoBehaviour
    {
        OutingPlayerController player;
        GestureCommand current;

        OutingPlayerController Player
        {
            // Looked up once and cached.
            get { return player ?? (player = GetComponent<OutingPlayerController>()); }
        }

        /// <summary>
        /// コマンドを全員の画面で実行する
        /// </summary>
        public void ExecuteSync(string commandBundleId)
        {
            Player.photonView.RPC("ExecuteGestureRpc", PhotonTargets.All, commandBundleId);
        }

        [PunRPC]
        void ExecuteGestureRpc(string commandBundleId)
        {
            GestureManager.LoadCommand(commandBundleId)
                .Where(command => command != null && this != null)
                .Subscribe(Execute)
                .AddTo(this);
        }

        void Execute(GestureCommand command)
        {
            if (current != null)
            {
                current.OnOtherExecute(Player, command);
            }
            current = command;
            command.Execute(Player, () =>
            {
                command.OnCompletedEffects(Player);
                // Example: if A is running and B starts, A's later completion leaves current at B.
                if (current == command)
                {
                    current = null;
                }
            });
        }
    }
}
