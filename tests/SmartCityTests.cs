using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class SmartCityTests : Scene
{
    class MeshKit : MeshSegmentBuilder
    {
        public Mesh Sector()
        {
            AddArcSector(Vector3.zero, Vector3.right, Vector3.forward, 1f, 2f, 4, 1, false, 0f, 0f, false, false, Vector2.zero, Vector2.one, false);
            ApplyMesh();
            return GeneratedMesh;
        }
    }

    [Fact]
    public void TheMeshKitBuildsAHalfRingIntoItsOwnMesh()
    {
        var kit = Create<MeshKit>(k => k.gameObject.AddComponent<MeshFilter>());
        Mesh mesh = kit.Sector();

        // Five angles over a half-turn, each a row from the outer radius 2 to the inner radius 1.
        Assert.Same(mesh, kit.GetComponent<MeshFilter>().sharedMesh);
        Assert.Equal(new[] { 2f, 1f, 2f, 1f, 2f, 1f, 2f, 1f, 2f, 1f }, mesh.vertices.Select(v => (float)Math.Round(v.magnitude, 4)));
        Assert.True(mesh.vertices[0] == new Vector3(-2, 0, 0) && mesh.vertices[9] == new Vector3(1, 0, 0));
        Assert.All(mesh.normals, n => Assert.Equal(Vector3.up, n));
        Assert.Equal(24, mesh.triangles.Length);
        UnityEngine.Object.Destroy(kit.gameObject);
        EngineLoop.RunFrames(2);
        Assert.True(mesh == null);
    }
}
