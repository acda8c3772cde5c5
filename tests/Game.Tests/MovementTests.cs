using Fusion.Addons.SimpleKCC;
using Stubs;
using UnityEngine;
using Xunit;

/// <summary>The player walks, runs, jumps and looks through ControllerKCC, its InputData and SimpleKCC.</summary>
public class MovementTests
{
    static Player Start(bool waitForTheStart = true)
    {
        GameScenes.Register();
        Host.EchoLogs = false;
        return GameScenes.StartLevel("Level 0", waitForTheStart);
    }

    // Holds the axes for the seconds, then steps one frame more: a tick reads the input of the frame before.
    static Vector3 Moved(Player p, float seconds, params (string axis, float value)[] axes)
    {
        var from = p.transform.position;
        // The frame count is seconds × 60, rounded, so one second holds the axes for 60 frames.
        for (int i = 0; i < Mathf.RoundToInt(seconds * 60); i++)
        {
            foreach (var (axis, value) in axes) Host.SetAxis(axis, value);
            Host.Step();
        }
        Host.Step();
        return p.transform.position - from;
    }

    [Theory]
    [InlineData("Vertical", 0f, 3f, 0f)] // facing +x, forward walks 3 m in a second
    [InlineData("Vertical", 1f, 6f, 0f)]
    [InlineData("Horizontal", 0f, 0f, -3f)] // strafing right goes to -z
    public void Walking_MovesRelativeToTheFacingFasterWhileRunning(string axis, float run, float x, float z)
    {
        var p = Start();
        // This sets pitch 0 and yaw 90, so forward points along +x and right along -z, as the
        // cases expect.
        p.GetComponent<SimpleKCC>().SetLookRotation(0, 90);
        var moved = Moved(p, 1, (axis, 1), ("Run", run));
        Assert.True(Vector3.Distance(new Vector3(x, 0, z), moved) < 1e-3f, moved.ToString());
    }

    [Fact]
    public void Jumping_RisesAndLandsOnTheFloor()
    {
        var p = Start();
        float floor = p.transform.position.y;
        Host.PressButton("Jump");
        Host.StepSeconds(0.5f);
        Assert.InRange(p.transform.position.y - floor, 1f, 1.3f);
        Host.StepSeconds(1);
        // This is an exact comparison: 1.5 s after the jump, the player must be back at the floor
        // height recorded before it.
        Assert.Equal(floor, p.transform.position.y);
        Assert.True(p.GetComponent<SimpleKCC>().IsGrounded);
    }

    [Fact]
    public void Mouse_TurnsYawAndPitchUntilTheCursorIsFreed()
    {
        var p = Start();
        Host.SetAxis("Mouse X", 30);
        Host.SetAxis("Mouse Y", 10);
        Host.Step();
        Assert.Equal(new Vector2(-10, 30), p.GetComponent<SimpleKCC>().GetLookRotation());
        Assert.Equal(30f, p.transform.eulerAngles.y, 3);
        // Mouse Y 10 gave pitch -10, which reads back as 350 in Euler angles.
        Assert.Equal(350f, p.myCamera.localEulerAngles.x, 3); // KCCCamera follows the pitch

        Host.PressButton("Cancel"); // pause: the cursor is free and MouseLook off
        // This step lets the pause take hold before the next mouse input is set.
        Host.Step();
        Host.SetAxis("Mouse X", 30);
        Host.Step();
        Assert.Equal(new Vector2(-10, 30), p.GetComponent<SimpleKCC>().GetLookRotation());
    }

    [Fact]
    public void NothingMoves_BeforeTheCountdownOrInACar()
    {
        // Passing false starts the level without waiting, so the countdown is still running and
        // gameStarted stays false.
        var p = Start(false);
        Host.Step();
        Assert.Equal(Vector3.zero, Moved(p, 1, ("Vertical", 1), ("Mouse X", 30)));
        Assert.Equal(Vector2.zero, p.GetComponent<SimpleKCC>().GetLookRotation());
        Assert.False(p.gameStarted);

        p = VehicleTests.Go("Level 3");
        VehicleTests.Enter(p);
        // The look after entering the car is the baseline; the mouse input that follows must leave
        // it unchanged.
        var look = p.GetComponent<SimpleKCC>().GetLookRotation();
        Assert.Equal(Vector3.zero, Moved(p, 1, ("Vertical", 1), ("Mouse X", 30)));
        Assert.Equal(look, p.GetComponent<SimpleKCC>().GetLookRotation());
    }
}
