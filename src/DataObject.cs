/*
 * Empty subclass of BaseObject, base for MoveInfo and GameEndScoreInfo.
 */
using UnityEngine;

public class DataObject : BaseObject
{
}
