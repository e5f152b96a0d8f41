/*
 * Sorts the mesh objects of one stage section into a physics list and a non-physics list, chosen
 * by the flag passed with each add; EnablePhysics has an empty body.
 */
namespace MM25D
{
public class StageSection
{
	public int ID	= 0;

	private System.Collections.Generic.List<MM25D.MeshObject> _physicsMeshObjects = new System.Collections.Generic.List<MM25D.MeshObject>();
	private System.Collections.Generic.List<MM25D.MeshObject> _nonPhysicsMeshObjects = new System.Collections.Generic.List<MM25D.MeshObject>();

	public void AddMeshObject(MM25D.MeshObject meshobject, bool physicsrelevant)
	{
		if (physicsrelevant == true)
			_physicsMeshObjects.Add(meshobject);
		else
			_nonPhysicsMeshObjects.Add(meshobject);
	}

	public void EnablePhysics(bool enable)
	{
	}
}
}
