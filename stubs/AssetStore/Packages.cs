// Stand-in for small asset-store components the scripts touch: bl_Joystick, MouseLook, the vehicle asset's BuggyControl and VehicleCamera, ESPT2Utility (not available from a registry).
using System;
using System.Collections.Generic;
using UnityEngine;

public class bl_Joystick : MonoBehaviour
{
    public float Vertical { get; set; }
    public float Horizontal { get; set; }
}

public class MouseLook : MonoBehaviour { }

public class ESPT2Utility : MonoBehaviour { }

public class BuggyControl : MonoBehaviour
{
    [Serializable]
    public class CarSetting
    {
        public List<Transform> cameraSwitchView = new List<Transform>();
    }

    public CarSetting carSetting = new CarSetting();
    public bool activeControl;
}

public class VehicleCamera : MonoBehaviour
{
    public Transform target;
    public List<Transform> cameraSwitchView = new List<Transform>();
}
