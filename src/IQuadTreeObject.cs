using UnityEngine;

namespace Utils
{
    /// <summary>
    /// An object that a QuadTree can hold; it is sorted into cells by its position.
    /// </summary>
    public interface IQuadTreeObject
    {
        Vector2 QuadTreePosition { get; }
    }
}
