/*
 * Builds the obstacle list for this group from its direct children. Initialize makes sure each
 * child has an OutingObstacleController and looks up master data by the child's name. Only
 * children with matching data are initialized and listed. ObstacleControllers builds the list
 * lazily from the serialized master. DestroyComponents removes the listed components and nulls the
 * list, so the next access rebuilds it.
 */
using System.Collections.Generic;
using UnityEngine;
using Selririx.Framework;
using UniRx;
using UniRx.Triggers;

namespace Selririx.Pocoran.Controllers.Quest
{
    public class OutingObstacleGroupController : CustomMonoBehaviour
    {
        List<Controller.OutingObstacleController> obstacleControllers;

        public Models.OutingObstacleMaster master;

        #region PROPERTY
        public List<Controller.OutingObstacleController> ObstacleControllers
        {
            get
            {
                if (obstacleControllers == null)
                {
                    // Uses the serialized master field, so the lazy path depends on it being
                    // assigned in the scene or prefab.
                    Initialize(master);
                }

                return obstacleControllers;
            }
        }
        #endregion PROPERTY        


        public void Initialize(Models.OutingObstacleMaster master)
        {
            this.master = master;

            obstacleControllers = new List<Controller.OutingObstacleController>();
            Transform groupTransform = GetComponent<Transform>();

            // Iterating a Transform visits only its direct children, not deeper descendants.
            foreach (Transform child in groupTransform)
            {
                Controller.OutingObstacleController obstacleController = child.GetComponent<Controller.OutingObstacleController>();

                if (obstacleController == null)
                {
                    // The component is added before the data lookup. A child without data keeps an
                    // uninitialized component that is not in the list, so DestroyComponents does
                    // not remove it.
                    obstacleController = child.gameObject.AddComponent<Controller.OutingObstacleController>();
                }

                Models.OutingObstacleMasterData data = master.GetData(child.name);

                if (data == null)
                {
                    continue;
                }

                obstacleController.Initialize(data.territoryData);

                obstacleControllers.Add(obstacleController);                
            }
        }

        public void DestroyComponents()
        {
            if (obstacleControllers == null)
            {
                return;
            }
            
            // DestroyImmediate removes just the controller components, and their GameObjects stay.
            obstacleControllers.ForEach(x => DestroyImmediate(x));
            obstacleControllers = null;
        }

        public void AddObstacle(Controller.OutingObstacleController obstacle)
        {
            // The list must already exist, either from Initialize or from reading
            // ObstacleControllers. After DestroyComponents it is null, and Add would throw.
            obstacleControllers.Add(obstacle);
            obstacle.transform.SetParent(this.transform);
        }
    }
}
