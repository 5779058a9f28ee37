/*
 * Empty subclass of BaseObject with no members of its own.
 */
using UnityEngine;

public class ComponentObject : BaseObject 
{
}
