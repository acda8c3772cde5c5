// Stand-in for UnityEngine.Matrix4x4 (Unity engine, not available from a registry).
using System;
using NMatrix = System.Numerics.Matrix4x4;

namespace UnityEngine;

// Column-vector convention: a point p is transformed as M * p. Field names are mRowColumn.
public struct Matrix4x4
{
    public float m00, m10, m20, m30;
    public float m01, m11, m21, m31;
    public float m02, m12, m22, m32;
    public float m03, m13, m23, m33;

    public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
    {
        m00 = column0.x; m10 = column0.y; m20 = column0.z; m30 = column0.w;
        m01 = column1.x; m11 = column1.y; m21 = column1.z; m31 = column1.w;
        m02 = column2.x; m12 = column2.y; m22 = column2.z; m32 = column2.w;
        m03 = column3.x; m13 = column3.y; m23 = column3.z; m33 = column3.w;
    }

    public static Matrix4x4 zero => new Matrix4x4();

    public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

    // Column-major: index = row + column * 4.
    public float this[int index]
    {
        get
        {
            switch (index)
            {
                case 0: return m00;
                case 1: return m10;
                case 2: return m20;
                case 3: return m30;
                case 4: return m01;
                case 5: return m11;
                case 6: return m21;
                case 7: return m31;
                case 8: return m02;
                case 9: return m12;
                case 10: return m22;
                case 11: return m32;
                case 12: return m03;
                case 13: return m13;
                case 14: return m23;
                case 15: return m33;
                default: throw new IndexOutOfRangeException("Invalid matrix index!");
            }
        }
        set
        {
            switch (index)
            {
                case 0: m00 = value; break;
                case 1: m10 = value; break;
                case 2: m20 = value; break;
                case 3: m30 = value; break;
                case 4: m01 = value; break;
                case 5: m11 = value; break;
                case 6: m21 = value; break;
                case 7: m31 = value; break;
                case 8: m02 = value; break;
                case 9: m12 = value; break;
                case 10: m22 = value; break;
                case 11: m32 = value; break;
                case 12: m03 = value; break;
                case 13: m13 = value; break;
                case 14: m23 = value; break;
                case 15: m33 = value; break;
                default: throw new IndexOutOfRangeException("Invalid matrix index!");
            }
        }
    }

    public float this[int row, int column]
    {
        get => this[row + column * 4];
        set => this[row + column * 4] = value;
    }

    /// <summary>
    /// A row outside 0 to 3 still throws IndexOutOfRangeException, but from the indexer with
    /// "Invalid matrix index!" (row 4 gets as far as this[4, 3], index 16), while Unity's GetRow
    /// throws with its own row-index message.
    /// </summary>
    public Vector4 GetRow(int index) =>
        new Vector4(this[index, 0], this[index, 1], this[index, 2], this[index, 3]);

    public Matrix4x4 inverse => Inverse(this);

    // A matrix that cannot be inverted gives the zero matrix.
    public static Matrix4x4 Inverse(Matrix4x4 m)
    {
        // Inverting the transpose and transposing back is the same, so the row/column
        // convention of System.Numerics does not matter here.
        NMatrix n = new NMatrix(
            m.m00, m.m01, m.m02, m.m03,
            m.m10, m.m11, m.m12, m.m13,
            m.m20, m.m21, m.m22, m.m23,
            m.m30, m.m31, m.m32, m.m33);
        if (!NMatrix.Invert(n, out NMatrix i))
            return zero;
        return new Matrix4x4
        {
            m00 = i.M11, m01 = i.M12, m02 = i.M13, m03 = i.M14,
            m10 = i.M21, m11 = i.M22, m12 = i.M23, m13 = i.M24,
            m20 = i.M31, m21 = i.M32, m22 = i.M33, m23 = i.M34,
            m30 = i.M41, m31 = i.M42, m32 = i.M43, m33 = i.M44,
        };
    }

    public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
    {
        Vector3 right = q * Vector3.right * s.x;
        Vector3 up = q * Vector3.up * s.y;
        Vector3 forward = q * Vector3.forward * s.z;
        return new Matrix4x4(
            new Vector4(right.x, right.y, right.z, 0f),
            new Vector4(up.x, up.y, up.z, 0f),
            new Vector4(forward.x, forward.y, forward.z, 0f),
            new Vector4(pos.x, pos.y, pos.z, 1f));
    }

    public static Matrix4x4 Scale(Vector3 vector) =>
        new Matrix4x4 { m00 = vector.x, m11 = vector.y, m22 = vector.z, m33 = 1f };

    // OpenGL-style projection: camera looks down -Z, depth maps to [-1, 1].
    public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
    {
        float f = 1f / MathF.Tan(fov * Mathf.Deg2Rad * 0.5f);
        float depth = zNear - zFar;
        return new Matrix4x4
        {
            m00 = f / aspect,
            m11 = f,
            m22 = (zFar + zNear) / depth,
            m23 = 2f * zFar * zNear / depth,
            m32 = -1f,
        };
    }

    public Vector3 MultiplyPoint(Vector3 point)
    {
        float x = m00 * point.x + m01 * point.y + m02 * point.z + m03;
        float y = m10 * point.x + m11 * point.y + m12 * point.z + m13;
        float z = m20 * point.x + m21 * point.y + m22 * point.z + m23;
        float w = m30 * point.x + m31 * point.y + m32 * point.z + m33;
        return new Vector3(x / w, y / w, z / w);
    }

    public Vector3 MultiplyPoint3x4(Vector3 point) => new Vector3(
        m00 * point.x + m01 * point.y + m02 * point.z + m03,
        m10 * point.x + m11 * point.y + m12 * point.z + m13,
        m20 * point.x + m21 * point.y + m22 * point.z + m23);

    public Vector3 MultiplyVector(Vector3 vector) => new Vector3(
        m00 * vector.x + m01 * vector.y + m02 * vector.z,
        m10 * vector.x + m11 * vector.y + m12 * vector.z,
        m20 * vector.x + m21 * vector.y + m22 * vector.z);

    public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
    {
        Matrix4x4 r = new Matrix4x4();
        for (int row = 0; row < 4; row++)
        {
            for (int col = 0; col < 4; col++)
            {
                r[row, col] = a[row, 0] * b[0, col] + a[row, 1] * b[1, col]
                    + a[row, 2] * b[2, col] + a[row, 3] * b[3, col];
            }
        }
        return r;
    }

    public static Vector4 operator *(Matrix4x4 m, Vector4 v) => new Vector4(
        m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
        m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
        m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
        m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
}
