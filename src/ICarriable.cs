/*
 * Carry states, and an interface for objects dropped at a mouse position.
 */
using UnityEngine;

public enum CarryMode
{
    IDLE, CARRY
};

public interface ICarriable
{
    void DropCarriable(Vector3 mousePosition);
}
