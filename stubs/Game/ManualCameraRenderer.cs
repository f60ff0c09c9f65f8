// Stand-in for the game's ManualCameraRenderer (the ship's map monitor): its camera, its screen mesh, which material
// slot is the screen, the on/off screen materials and the camera views' materials.
using Unity.Netcode;
using UnityEngine;

public class ManualCameraRenderer : NetworkBehaviour
{
    public Camera cam;
    public MeshRenderer mesh;
    public int materialIndex;
    public Material onScreenMat;
    public Material offScreenMat;
    public CameraView[] cameraViews = new CameraView[0];

    public class CameraView
    {
        public Material cameraMaterial;
    }
}
