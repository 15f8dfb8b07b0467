/*
 * Names a node's position as zero, up or down; MNode starts at zero.
 */
namespace Ivy
{
    public enum MeshPos
    {
        zero = 0,
        up = 1,
        down = 2,
    }
}
