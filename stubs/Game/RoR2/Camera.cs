// Stand-in for the game's camera plumbing (plain storage): camera rigs, camera states/params, override cams, fade to black.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public struct CameraState
    {
        public Vector3 position;
        public Quaternion rotation;
        public float fov;
    }

    public interface ICameraStateProvider
    {
        void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState);
        bool IsUserLookAllowed(CameraRigController cameraRigController);
        bool IsUserControlAllowed(CameraRigController cameraRigController);
        bool IsHudAllowed(CameraRigController cameraRigController);
    }

    public class CameraRigController : MonoBehaviour
    {
        public static readonly List<CameraRigController> readOnlyInstancesList = new List<CameraRigController>();
        public GameObject target;
        public NetworkUser viewer;
        public bool enableFading = true;
        public CameraState currentCameraState;
        private CameraState lerpCameraState;
        private ICameraStateProvider overrideCam;
        public bool hasOverride => overrideCam != null;

        private void OnEnable() => readOnlyInstancesList.Add(this);
        private void OnDisable() => readOnlyInstancesList.Remove(this);

        /// <summary>
        /// lerpDuration is ignored here because LateUpdate copies the new override's state
        /// directly, so the view switches at once, while the game blends into it over that time.
        /// </summary>
        public void SetOverrideCam(ICameraStateProvider newOverrideCam, float lerpDuration = 1f)
        {
            if (newOverrideCam == overrideCam) return;
            lerpCameraState = currentCameraState;
            overrideCam = newOverrideCam;
        }

        public bool IsOverrideCam(ICameraStateProvider testOverrideCam) => overrideCam == testOverrideCam;

        private void LateUpdate()
        {
            if (overrideCam is Object o && !o) overrideCam = null;
            if (overrideCam != null) overrideCam.GetCameraState(this, ref currentCameraState);
            else if (target)
            {
                // With no override the camera sits at a fixed offset from the target and
                // CameraTargetParams is not read, unlike the game; a target at (0, 0, 0) puts the
                // camera at (0, 2, -8).
                currentCameraState.position = target.transform.position + new Vector3(0f, 2f, -8f);
                currentCameraState.rotation = Quaternion.LookRotation(target.transform.position - currentCameraState.position);
                if (currentCameraState.fov <= 0f) currentCameraState.fov = 60f;
            }
        }
    }

    public struct CharacterCameraParamsData
    {
        public float pivotVerticalOffset;
        public Vector3 idealLocalCameraPos;
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public struct CameraParamsOverrideRequest
        {
            public CharacterCameraParamsData cameraParamsData;
            public float priority;
        }

        public struct CameraParamsOverrideHandle
        {
            internal int id;
        }

        public CharacterCameraParams cameraParams;
        public Transform cameraPivotTransform;
        public readonly Dictionary<int, CameraParamsOverrideRequest> overrides = new Dictionary<int, CameraParamsOverrideRequest>();
        private int nextId;

        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration = 0.2f)
        {
            int id = ++nextId;
            overrides[id] = request;
            return new CameraParamsOverrideHandle { id = id };
        }

        public CameraParamsOverrideHandle RemoveParamsOverride(CameraParamsOverrideHandle handle, float transitionDuration = 0.2f)
        {
            overrides.Remove(handle.id);
            return default;
        }
    }

    public static class FadeToBlackManager
    {
        public static int fadeCount;
        private static float alpha;
    }
}
