/*
 * Specializes the group list for rank path checkpoints, each drawn by a checkpoint item
 * controller.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIRankPathCheckpointListController : GUIGroupListController<RankPath.Checkpoint, GUIRankPathCheckpointController>
{
    private void Start()
    {
        
    }

    private void Update()
    {
    
    }
}
