/*
 * A level segment of a top and bottom Ground plus a grass strip, also run in the editor, which
 * reports where the next block attaches and rebuilds its grounds from leftTop and rightBottom.
 * Static helpers locate ground surfaces by raycasting upward on the Ground layer.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WorldBlock : MonoBehaviour, IWorldBlock {
    public Vector2 leftTop;

    public Vector2 rightBottom;

    public Ground bottom;

    public Ground top;

    public GrassRenderer grassRenderer;

    public Vector2 NextBlockAt {
        // Attachment point sits 0.01 left of the bottom ground's end, e.g. an end at (10, 0) gives
        // (9.99, 0).
        get { return bottom.NextBlockAt + new Vector2(-0.01f, 0); }
    }

    public Vector2 BlockTopAt {
        get { return top.transform.position + new Vector3(0.01f, 0, 0); }
    }

    public void SetBlockStart(Vector2 position) {
        transform.position = position;
    }

    public void SetBlockTopEnd(Vector2 position) {
        // The endpoint is passed relative to the top ground: x to the right, y measured downward,
        // so position (5, 2) with top at (1, 3) gives (4, 1).
        top.SetEndpoint(new Vector2(position.x - top.transform.position.x, top.transform.position.y - position.y));
    }

    public void Recreate() {
        top.transform.localPosition = new Vector3(leftTop.x, leftTop.y, top.transform.localPosition.z);
        bottom.SetEndpoint(rightBottom);

        top.Recreate();
        bottom.Recreate();
    }

    public void RecalculateParent() {
        if (transform.parent != null) {
            IWorldBlock parentBlock = transform.parent.GetComponent<IWorldBlock>();
            if (parentBlock != null) {
                parentBlock.RecalculateParent();
            }
        }
    }

    public ManagedTrigger[] Triggers {
        // This block type exposes no triggers.
        get { return null; }
    }

    public static Vector3 GetGroundPosition(IWorldBlock worldBlock, float x) {
        float y = worldBlock.transform.position.y;
        // Casts 400 units upward from 200 below the block's height, so only Ground within that
        // band is found.
        RaycastHit2D hit = Physics2D.Raycast(new Vector2(x, y - 200), Vector2.up, 400, LayerMask.GetMask("Ground"));
        RaycastHit2D prev = hit;
        int it = 0;
        // Re-casts from 0.5 above each hit and keeps climbing while the next surface is under 0.5
        // further up, for at most 100 steps; the result is the last surface reached, lifted by
        // 0.5.
        do {
            it++;
            prev = hit;
            hit = Physics2D.Raycast(hit.point + new Vector2(0, 0.5f), Vector2.up, 400, LayerMask.GetMask("Ground"));
        } while (hit.collider != null && hit.distance < 0.5f && it < 100);
        return new Vector3(prev.point.x, prev.point.y + 0.5f, worldBlock.transform.position.z);
    }

    public static Vector3 GetGroundPosition(Vector2 position, out bool isHit) {
        float y = position.y;
        float x = position.x;
        RaycastHit2D hit = Physics2D.Raycast(new Vector2(x, y - 200), Vector2.up, 400, LayerMask.GetMask("Ground"));
        if (hit.collider == null) {
            isHit = false;
            // On a miss the position is zero and isHit is false, so callers must check the flag.
            return Vector2.zero;
        }
        isHit = true;
        return new Vector3(hit.point.x, hit.point.y, 0);
    }

    public void ProcessAdditionalBlockConnections(IWorldBlock previousBlock) {
        // Grass is built only in play mode, continuing from the previous WorldBlock's
        // LastStrawBones, or from null when there is no previous WorldBlock.
        if (Application.isPlaying) {
            if (previousBlock == null || !(previousBlock is WorldBlock)) {
                grassRenderer.GenerateGrass(null);
            }
            else {
                grassRenderer.GenerateGrass(((WorldBlock)previousBlock).grassRenderer.LastStrawBones);
            }
        }
    }

    Transform IWorldBlock.transform {
        get { return transform; }
    }
}
