/*
 * Drives procedural idle motion on a character rig: random blinks through blendshape weights, a
 * small gaze jump after each blink group, and breathing sway on the spine and head bones. Start
 * optionally fills unassigned references by name search under searchRoot, then caches blink
 * blendshape indices and the bones' local rotations. Each LateUpdate rebuilds spine, head and eye
 * rotations from those cached rotations, so the offsets never add up from frame to frame. Blinking
 * runs as a coroutine chain (BlinkLoop, BlinkOnce, AnimateBlink) that writes weights through
 * SetBlinkWeights and only sets _gazeYawPitch for LateUpdate to apply. OnDisable stops the loop,
 * opens the lids and puts the cached rotations back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class IdleAnimation : MonoBehaviour
{
    /* ---------- Refs ---------- */
    public Transform searchRoot;
    public SkinnedMeshRenderer headRenderer;         // holds eyeBlinkLeft/Right
    public SkinnedMeshRenderer eyelashesRenderer;    // optional: second renderer with its own blendshapes (can mirror)
    public Transform headBone;
    public Transform leftEyeBone;
    public Transform rightEyeBone;

    [Tooltip("Lowest-to-highest, e.g. Spine -> Chest -> UpperChest. If empty, tries to infer from head parents.")]
    public Transform[] spineBones;

    [Tooltip("Invert axes if your rig's local eye axes are opposite.")]
    public bool invertEyeYaw = false;     // X
    public bool invertEyePitch = false;   // Y
    [Tooltip("Optional fixed vergence (healthy, coordinated): left +Y, right -Y. Set 0 to disable.")]
    public float fixedConvergenceYawDeg = 0f;

    public bool autoFindOnStart = true;
    /// <summary>
    /// Added to Time.time for the breathing phase and used as a Perlin noise coordinate, so
    /// characters with different offsets breathe out of step.
    /// </summary>
    public float phaseOffset = 0f;

    /* ---------- Blinking (randomized) ---------- */
    public bool enableBlink = true;
    public Vector2 blinkIntervalRange = new Vector2(2.5f, 6.0f);

    public float doubleBlinkChance = 0.15f;

    [Tooltip("Use 100 for ARKit-style weights. If your rig uses 0..1, set this to 1.")]
    public float blinkMaxWeight = 100f;

    /// <summary>
    /// Largest random difference between the two lids' peaks, as a fraction of blinkMaxWeight.
    /// </summary>
    public float blinkAsymmetry = 0.06f;

    public float blinkCloseTime = 0.06f;
    public float blinkHoldTime = 0.02f;
    public float blinkOpenTime = 0.10f;

    [Tooltip("0=open, 1=closed. Used to shape eyelid weights.")]
    public AnimationCurve blinkCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    /* ---------- Eyes (microsaccades after blink) ---------- */
    public bool enableEyeMicrosaccadeAfterBlink = true;

    [Tooltip("Delay after lids are fully open before applying the eye jump (seconds).")]
    public float eyeJumpDelay = 0.03f;

    [Tooltip("Max absolute yaw (Y) and pitch (X) in degrees for the idle gaze offsets.")]
    public Vector2 maxYawPitchDeg = new Vector2(2.0f, 1.2f);

    /* ---------- Breathing & posture ---------- */
    public bool enableBreathingIdle = true;

    public float breathsPerMinute = 14f;

    [Tooltip("Loop-safe: start and end values must match. Default 0→0, 0.5→1, 1→0.")]
    public AnimationCurve breathingCycleCurve = new AnimationCurve(
        new Keyframe(0f, 0f),
        new Keyframe(0.5f, 1f),
        new Keyframe(1f, 0f)
    );

    public float intensity = 1f;

    /// <summary>
    /// Euler degrees per axis reached when the breathing value v is ±1, scaled per bone by its
    /// place in the chain.
    /// </summary>
    public Vector3 spineRotationDegrees = new Vector3(-1.2f, 0.2f, 0.3f);
    public Vector3 headRotationDegrees = new Vector3(0.6f, 0.2f, 0.2f);

    /// <summary>
    /// Strength of the Perlin wobble added to the breathing wave; noiseSpeed scales how fast the
    /// noise coordinate moves with time.
    /// </summary>
    public float noiseAmount = 0.15f;
    public float noiseSpeed = 0.6f;

    public bool logWarnings = true;

    // Cached blendshape indices
    int _blinkLeftIndex = -1, _blinkRightIndex = -1;
    int _lashBlinkLeftIndex = -1, _lashBlinkRightIndex = -1;

    // Cached base rotations & running state
    readonly Dictionary<Transform, LocalPose> _baseRot = new(32);
    Coroutine _blinkRoutine;
    Vector2 _gazeYawPitch; // idle gaze offset (degrees), not blink-synced

    struct LocalPose
    {
        public Quaternion rot;
    }

    /// <summary>
    /// Unity calls this when the component is added or reset in the editor, giving each instance
    /// its own breathing phase.
    /// </summary>
    void Reset()
    {
        searchRoot = transform;
        phaseOffset = Random.Range(0f, 1000f);
    }

    void Start()
    {
        if (!searchRoot) searchRoot = transform;
        // Zero is treated as unset, so an instance left at 0 still gets a random phase at runtime.
        if (phaseOffset == 0f) phaseOffset = Random.Range(0f, 1000f);

        // Must come before both caches, since the index and rotation caches read the renderers and
        // bones it finds.
        if (autoFindOnStart) AutoFind();
        CacheBlendshapeIndices();
        CacheBaseRotations();
        _gazeYawPitch = Vector2.zero; // start straight

        // OnEnable runs before Start on first activation and may already have started the loop;
        // the null check keeps a second loop from starting.
        if (enableBlink && _blinkRoutine == null) _blinkRoutine = StartCoroutine(BlinkLoop());

        if (logWarnings && enableEyeMicrosaccadeAfterBlink)
        {
            if (!leftEyeBone || !rightEyeBone)
                Debug.LogWarning("IdleAnimation: Assign leftEyeBone & rightEyeBone (or adjust name tokens) or eyes won't move.");
        }
    }

    void OnEnable()
    {
        // Start runs only once, so enabling the component again restarts here the blink that
        // OnDisable stopped.
        if (enableBlink && _blinkRoutine == null) _blinkRoutine = StartCoroutine(BlinkLoop());
    }

    void OnDisable()
    {
        if (_blinkRoutine != null) StopCoroutine(_blinkRoutine);
        _blinkRoutine = null;
        // Writes nothing when enableBlink is off, because SetBlinkWeights returns early in that
        // case.
        SetBlinkWeights(0f, 0f);
        RestoreBaseRotations();
    }

    /* ---------- Eye + Posture driving ---------- */

    void LateUpdate()
    {
        // Retries every frame while no bone is cached, so bones assigned after Start are picked
        // up.
        if (_baseRot.Count == 0) CacheBaseRotations();
        if (enableBreathingIdle) ApplyBreathing();
        ApplyEyesFromGazeOffset();
    }

    void ApplyBreathing()
    {
        float bps = breathsPerMinute / 60f;
        float phase = (Time.time + phaseOffset) * bps;
        // Fractional part of the phase, so t cycles through 0..1 once per breath; at 14 breaths
        // per minute one cycle lasts about 4.3 seconds.
        float t = phase - Mathf.Floor(phase);

        // 0→1→0, then center around 0 so we oscillate −1..+1 without a net drift
        float wave = (Mathf.Clamp01(breathingCycleCurve.Evaluate(t)) - 0.5f) * 2f;

        // Two noise samples at different speeds are centered to about -1..1 and blended 60/40, so
        // n stays within about ±noiseAmount.
        float n1 = (Mathf.PerlinNoise(phaseOffset * 0.11f, Time.time * noiseSpeed) - 0.5f) * 2f;
        float n2 = (Mathf.PerlinNoise(phaseOffset * 0.23f, Time.time * noiseSpeed * 1.17f) - 0.5f) * 2f;
        float n = (n1 * 0.6f + n2 * 0.4f) * noiseAmount;

        // With the default curve, t = 0.5 gives wave = (1 - 0.5) * 2 = 1 and t = 0 gives -1; noise
        // then shifts this by at most about 0.35 * noiseAmount.
        float v = (wave + n * 0.35f) * intensity;

        ApplySpineRotations(v);
        ApplyHeadRotation(v);
    }

    void ApplySpineRotations(float v)
    {
        if (spineBones == null || spineBones.Length == 0) return;

        int count = spineBones.Length;
        for (int i = 0; i < count; i++)
        {
            var spine = spineBones[i];
            if (!spine || !_baseRot.TryGetValue(spine, out var pose)) continue;

            // Each bone's share grows from the lowest to the highest bone; with three bones w is
            // 0, 0.5, 1, which SmoothStep(0.15, 1, w) turns into 0.15, 0.575 and 1.
            float w = (count == 1) ? 1f : (float)i / (count - 1);
            w = Mathf.SmoothStep(0.15f, 1f, w);

            Vector3 erot = spineRotationDegrees * (v * w);
            // The offset multiplies on the right of the cached rotation, so it turns about the
            // bone's own rest axes and replaces the previous frame's offset.
            spine.localRotation = pose.rot * Quaternion.Euler(erot);
        }
    }

    void ApplyHeadRotation(float v)
    {
        if (!headBone) return;
        if (!_baseRot.TryGetValue(headBone, out var headPose)) return;

        Vector3 hrot = headRotationDegrees * v;
        headBone.localRotation = headPose.rot * Quaternion.Euler(hrot);
    }

    /// <summary>
    /// Applies idle gaze offsets around the *current* base rotations of the eyes/head,
    /// so blinks can never change where the eyes look.
    /// </summary>
    void ApplyEyesFromGazeOffset()
    {
        if (!leftEyeBone || !rightEyeBone) return;
        if (!_baseRot.TryGetValue(leftEyeBone, out var leftPose)) return;
        if (!_baseRot.TryGetValue(rightEyeBone, out var rightPose)) return;

        // Eye turns use the axes of the head when one is set, otherwise the eye's parent,
        // otherwise this object.
        Transform aimSpace = headBone ? headBone : (leftEyeBone.parent ? leftEyeBone.parent : transform);

        float yaw = _gazeYawPitch.x * (invertEyeYaw ? -1f : 1f);
        float pitch = _gazeYawPitch.y * (invertEyePitch ? -1f : 1f);

        // Pitch about the aim space's world right axis is applied first, then yaw about its up
        // axis.
        var qBaseAim = Quaternion.AngleAxis(pitch, aimSpace.right);
        var qYawAim = Quaternion.AngleAxis(yaw, aimSpace.up) * qBaseAim;

        // The same angle is added to the left eye and subtracted from the right, so both turn by
        // equal amounts in opposite directions.
        float conv = fixedConvergenceYawDeg;
        var qLeft = Quaternion.AngleAxis(conv, aimSpace.up) * qYawAim;
        var qRight = Quaternion.AngleAxis(-conv, aimSpace.up) * qYawAim;

        SetEyeWorldRotationFromBase(leftEyeBone, leftPose.rot, qLeft);
        SetEyeWorldRotationFromBase(rightEyeBone, rightPose.rot, qRight);
    }

    /// <summary>
    /// Applies a world-space delta (worldDelta) onto a baseline *local* rotation stored at manager start.
    /// </summary>
    void SetEyeWorldRotationFromBase(Transform eye, Quaternion baseLocalRot, Quaternion worldDelta)
    {
        // Rebuilds the rest pose in world space from the parent's current rotation, so head motion
        // carries the eyes and the gaze offset stays relative to the head.
        Quaternion parentRot = eye.parent ? eye.parent.rotation : Quaternion.identity;
        Quaternion baseWorld = parentRot * baseLocalRot;
        // Pre-multiplying applies the delta in world axes; with zero gaze and zero convergence the
        // eye returns exactly to its cached local rotation.
        eye.rotation = worldDelta * baseWorld;
    }

    /* ---------- Eye microsaccade (after lids open) ---------- */

    void TriggerEyeMicrosaccade()
    {
        if (!enableEyeMicrosaccadeAfterBlink) return;
        if (!leftEyeBone || !rightEyeBone) return;

        // Each jump replaces the old gaze instead of adding to it, so the gaze always stays within
        // ±maxYawPitchDeg.
        float dx = Triangular(-maxYawPitchDeg.x, maxYawPitchDeg.x);
        float dy = Triangular(-maxYawPitchDeg.y, maxYawPitchDeg.y);

        _gazeYawPitch = new Vector2(dx, dy);
    }

    static float Triangular(float min, float max)
    {
        // The difference of two uniform values lies in -1..1 and is most likely near 0; for min -2
        // and max 2 the result spans -2..2, centered on 0.
        float u = Random.value - Random.value;
        float half = (max - min) * 0.5f;
        return (max + min) * 0.5f + u * half;
    }

    IEnumerator EyeJumpAfterDelay(float delay)
    {
        if (delay > 0f) yield return new WaitForSeconds(delay);
        TriggerEyeMicrosaccade();
    }

    /* ---------- Blink loop (randomized) ---------- */

    IEnumerator BlinkLoop()
    {
        // Allow the first frame so computed poses are stable
        yield return null;

        while (enableBlink)
        {
            // Random.Range with floats can return either end; the default waits 2.5 to 6 seconds
            // between blink groups.
            float wait = Random.Range(blinkIntervalRange.x, blinkIntervalRange.y);
            if (wait > 0f) yield return new WaitForSeconds(wait);

            // With the default 0.15, about one blink group in seven has two blinks.
            bool isDouble = Random.value < doubleBlinkChance;
            int blinkCount = isDouble ? 2 : 1;

            for (int i = 0; i < blinkCount; i++)
            {
                // Only the last blink of a group requests the gaze jump; yielding the nested
                // enumerator makes Unity wait until BlinkOnce finishes.
                bool isLast = (i == blinkCount - 1);

                // Perform a single blink and, if this is the last one, request an eye jump
                yield return BlinkOnce(isLast);

                // If there are more blinks, micro-pause in eyes-closed pose
                if (i < blinkCount - 1)
                {
                    // BlinkOnce has already set the weights to zero by this point, so the pause
                    // passes with the lids open.
                    float pause = Random.Range(0.06f, 0.14f);
                    yield return new WaitForSeconds(pause);
                }
            }
        }
    }

    IEnumerator BlinkOnce(bool triggerEyeJumpAfter)
    {
        float asym = Random.Range(-blinkAsymmetry, blinkAsymmetry);
        // The clamp caps one side at full weight: asym 0.04 with weight 100 gives left 100 and
        // right 96, while a negative asym lowers the left lid instead.
        float leftPeak = Mathf.Clamp01(1f + asym) * blinkMaxWeight;
        float rightPeak = Mathf.Clamp01(1f - asym) * blinkMaxWeight;

        // Close
        yield return AnimateBlink(0f, 1f, blinkCloseTime, leftPeak, rightPeak);

        // Optional hold
        if (blinkHoldTime > 0f)
        {
            // Holds at the full peak, skipping the curve, for blinkHoldTime seconds.
            SetBlinkWeights(leftPeak, rightPeak);
            yield return new WaitForSeconds(blinkHoldTime);
        }

        // Open
        yield return AnimateBlink(1f, 0f, blinkOpenTime, leftPeak, rightPeak);
        // Forces fully open lids even if the curve does not end at exactly 0.
        SetBlinkWeights(0f, 0f);

        // Eyes jump right after lids are fully open (if requested)
        if (triggerEyeJumpAfter && enableEyeMicrosaccadeAfterBlink)
        {
            // Started as a separate coroutine so the delay does not hold up BlinkLoop's next wait.
            StartCoroutine(EyeJumpAfterDelay(eyeJumpDelay));
        }
    }

    IEnumerator AnimateBlink(float from, float to, float duration, float leftPeak, float rightPeak)
    {
        if (duration <= 0f)
        {
            float eval = Mathf.Clamp01(blinkCurve.Evaluate(to));
            SetBlinkWeights(leftPeak * eval, rightPeak * eval);
            yield break;
        }

        float t = 0f;
        while (t < duration)
        {
            // Elapsed time is added before evaluating, so the first frame already shows some
            // movement and the last frame is clamped to exactly the target.
            t += Time.deltaTime;
            float n = Mathf.Clamp01(t / duration);
            // Opening runs the curve backwards from 1 to 0; at 60 fps a 0.06 s close takes about
            // four frames.
            float time01 = Mathf.Lerp(from, to, n);
            float eval = Mathf.Clamp01(blinkCurve.Evaluate(time01));
            SetBlinkWeights(leftPeak * eval, rightPeak * eval);
            yield return null;
        }
    }

    void SetBlinkWeights(float left, float right)
    {
        // References that were not found keep index -1 and are skipped below.
        if (!enableBlink) return;

        if (headRenderer)
        {
            if (_blinkLeftIndex >= 0) headRenderer.SetBlendShapeWeight(_blinkLeftIndex, left);
            if (_blinkRightIndex >= 0) headRenderer.SetBlendShapeWeight(_blinkRightIndex, right);
        }

        // Mirror on eyelash renderer if it uses its own blendshape rig
        if (eyelashesRenderer)
        {
            if (_lashBlinkLeftIndex >= 0) eyelashesRenderer.SetBlendShapeWeight(_lashBlinkLeftIndex, left);
            if (_lashBlinkRightIndex >= 0) eyelashesRenderer.SetBlendShapeWeight(_lashBlinkRightIndex, right);
        }
    }

    /* ---------- Rotations cache & restore ---------- */

    void CacheBaseRotations()
    {
        void Add(Transform t)
        {
            // Skips missing bones and bones already cached, such as a head also listed in
            // spineBones.
            if (!t || _baseRot.ContainsKey(t)) return;
            _baseRot[t] = new LocalPose { rot = t.localRotation };
        }

        // Clearing first makes a repeat call take a fresh snapshot of the current local rotations.
        _baseRot.Clear();
        Add(headBone);
        Add(leftEyeBone);
        Add(rightEyeBone);
        if (spineBones != null) foreach (var c in spineBones) Add(c);
    }

    void RestoreBaseRotations()
    {
        // Destroyed transforms compare as false in Unity and are skipped.
        foreach (var kv in _baseRot)
            if (kv.Key)
                kv.Key.localRotation = kv.Value.rot;
    }

    /* ---------- Auto find & blendshape cache ---------- */

    void AutoFind()
    {
        // Prefer the head renderer that has blink blendshapes
        if (!headRenderer)
        {
            // Fills only unassigned fields; assigned references are never replaced.
            headRenderer = FindRendererWithBlendshapes(searchRoot,
                new[] { "eyeBlinkLeft", "eyeBlink_L", "blinkleft" });
        }

        // Eyelashes: look for a likely lash mesh, otherwise another renderer with blink blendshapes
        if (!eyelashesRenderer)
        {
            eyelashesRenderer = FindRendererByNameContains(searchRoot, new[] { "lash", "eyelash", "lashes" });
            if (!eyelashesRenderer)
            {
                // Excludes the head renderer, but if no other mesh has a matching blendshape this
                // returns the first other renderer that has any blendshapes.
                eyelashesRenderer = FindRendererWithBlendshapes(searchRoot,
                    new[] { "eyeBlinkLeft", "eyeBlink_L", "blinkleft" }, headRenderer);
            }
        }

        if (!headBone) headBone = FindTransformByName(searchRoot, new[] { "head" });
        if (!leftEyeBone) leftEyeBone = FindTransformByName(searchRoot, new[] { "lefteye", "eye_l", "l_eye", "eye.l", "eye left" });
        if (!rightEyeBone) rightEyeBone = FindTransformByName(searchRoot, new[] { "righteye", "eye_r", "r_eye", "eye.r", "eye right" });

        // If not assigned, try to infer a sane spine chain from the head's parents
        if ((spineBones == null || spineBones.Length == 0) && headBone)
        {
            // Runs only when no chain was given and a head bone was found.
            spineBones = InferSpineChainFromHead(headBone);
        }
    }

    void CacheBlendshapeIndices()
    {
        // A null renderer or a missing blendshape gives -1, which SetBlinkWeights treats as
        // absent.
        _blinkLeftIndex = FindBlinkIndex(headRenderer, isLeft: true);
        _blinkRightIndex = FindBlinkIndex(headRenderer, isLeft: false);

        _lashBlinkLeftIndex = FindBlinkIndex(eyelashesRenderer, isLeft: true);
        _lashBlinkRightIndex = FindBlinkIndex(eyelashesRenderer, isLeft: false);

        if (logWarnings && enableBlink && headRenderer)
        {
            if (_blinkLeftIndex < 0 || _blinkRightIndex < 0)
            {
                Debug.LogWarning("IdleAnimation: Could not find blink blendshapes on headRenderer (" +
                                 headRenderer.name + ").");
            }
        }
    }

    /* ---------- Utilities ---------- */

    static Transform FindTransformByName(Transform root, string[] tokens)
    {
        if (!root) return null;

        // Includes inactive objects and the root itself; depth below counts parents up to the top
        // of the scene, not up to root.
        var all = root.GetComponentsInChildren<Transform>(true);
        Transform best = null;
        int bestScore = int.MinValue;

        foreach (var t in all)
        {
            if (!t) continue;
            var name = t.name.ToLowerInvariant();
            int score = 0;

            foreach (var tok in tokens)
            {
                var low = tok.ToLowerInvariant();
                if (name.Contains(low))
                {
                    score += 10;
                    // Each matching token adds 10 and an exact name adds 20 more; a node named
                    // "head" at depth 5 scores 35, beating "headtop_end" at depth 6, which scores
                    // 16.
                    if (name == low) score += 20; // exact
                }
            }

            // Prefer deeper nodes (farther from root)
            int depth = 0;
            for (var cur = t; cur && cur.parent; cur = cur.parent) depth++;
            if (score > 0) score += depth;

            // Strict comparison keeps the first node found when two scores tie.
            if (score > bestScore)
            {
                bestScore = score;
                best = t;
            }
        }

        // Returns null when no token matched: depth is only added to a name that matched.
        return bestScore > 0 ? best : null;
    }

    static Transform[] InferSpineChainFromHead(Transform head)
    {
        var list = new List<Transform>(4);
        var cur = head.parent;
        int guard = 0;

        // Walks at most 12 ancestors and keeps every one whose name contains upperchest, chest or
        // spine.
        while (cur && guard < 12)
        {
            var n = cur.name.ToLowerInvariant();
            if (n.Contains("upperchest") || n.Contains("upper_chest"))
                list.Add(cur);
            else if (n.Contains("chest"))
                list.Add(cur);
            else if (n.Contains("spine"))
                list.Add(cur);

            cur = cur.parent;
            guard++;
        }

        // Ancestors are collected head-down; reversing gives lowest-to-highest, so Neck,
        // UpperChest, Chest, Spine, Hips yields Spine, Chest, UpperChest.
        list.Reverse();
        return list.ToArray();
    }

    static int FindBlinkIndex(SkinnedMeshRenderer smr, bool isLeft)
    {
        if (!smr || !smr.sharedMesh) return -1;

        // Explicit names first — includes ARKit L/R style
        var candidates = isLeft
            ? new[] { "eyeBlinkLeft", "eyeBlink_L", "eye_blink_l", "blinkleft", "blink_l", "blinkl" }
            : new[] { "eyeBlinkRight", "eyeBlink_R", "eye_blink_r", "blinkright", "blink_r", "blinkr" };

        var mesh = smr.sharedMesh;

        // Two-pass: prefer “wordish” boundary matches, then plain contains
        for (int pass = 0; pass < 2; pass++)
        {
            // Pass 0 needs a non-alphanumeric character or the string's edge on both sides of the
            // match; pass 1 accepts any substring.
            bool strictWordBoundary = (pass == 0);

            // Returns the first blendshape in mesh order that matches any candidate, not the
            // best-ranked candidate.
            for (int i = 0; i < mesh.blendShapeCount; i++)
            {
                var bsName = mesh.GetBlendShapeName(i);
                if (NameMatchesAny(bsName, candidates, strictWordBoundary))
                    return i;
            }
        }

        return -1;
    }

    static bool NameMatchesAny(string blendShapeName, string[] candidates, bool strictWordish)
    {
        if (string.IsNullOrEmpty(blendShapeName)) return false;

        string bs = blendShapeName.ToLowerInvariant();

        for (int i = 0; i < candidates.Length; i++)
        {
            string cand = candidates[i].ToLowerInvariant();
            // Only the first occurrence of each candidate is checked for word boundaries.
            int idx = bs.IndexOf(cand, System.StringComparison.Ordinal);
            if (idx < 0) continue;

            if (!strictWordish) return true;

            // "blink_lowerlid" contains "blink_l" but the next character is a letter, so it fails
            // here and can still match in the loose pass.
            bool leftBoundary = (idx == 0) || (!char.IsLetterOrDigit(bs[idx - 1]));
            int end = idx + cand.Length;
            bool rightBoundary = (end >= bs.Length) || (!char.IsLetterOrDigit(bs[end]));

            if (leftBoundary && rightBoundary) return true;
        }

        return false;
    }

    static SkinnedMeshRenderer FindRendererWithBlendshapes(Transform root, string[] mustContainAny, SkinnedMeshRenderer exclude = null)
    {
        if (!root) return null;

        var renderers = root.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        SkinnedMeshRenderer firstWithAnyBlend = null;

        foreach (var r in renderers)
        {
            if (!r || r == exclude || !r.sharedMesh) continue;

            var mesh = r.sharedMesh;
            if (mesh.blendShapeCount <= 0) continue;

            // Remembered as a fallback, so a mesh with any blendshapes is returned even when no
            // name matches.
            if (!firstWithAnyBlend) firstWithAnyBlend = r;

            for (int i = 0; i < mesh.blendShapeCount; i++)
            {
                var bsName = mesh.GetBlendShapeName(i);
                if (NameMatchesAny(bsName, mustContainAny, strictWordish: false))
                    return r;
            }
        }

        return firstWithAnyBlend;
    }

    static SkinnedMeshRenderer FindRendererByNameContains(Transform root, string[] tokens)
    {
        if (!root) return null;

        var renderers = root.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        // Returns the first renderer in hierarchy order whose name contains any token.
        foreach (var r in renderers)
        {
            if (!r) continue;
            var low = r.name.ToLowerInvariant();
            for (int i = 0; i < tokens.Length; i++)
            {
                if (low.Contains(tokens[i].ToLowerInvariant()))
                    return r;
            }
        }
        return null;
    }
}
