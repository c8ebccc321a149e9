using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq; // 必须引入 Linq 才能使用 OrderBy 和 Select

public class PlateBendingSolver : MonoBehaviour
{
    /// <summary>
    /// Points must form a full square grid. N is the floored square root, so with 10 points N is 3
    /// and the tenth point is indexed past the 3x3 array.
    /// </summary>
    public void Main(List<Displacement> displacements)
    {
        // ---- 第一部分：数据预处理 ----
        // 使用 LINQ 进行多级排序：
        // 1. OrderBy(p => p.XPosition) 按 X 排序作为主要排序。
        // 2. ThenBy(p => p.YPosition) 在 X 排序的基础上，再按 Y 进行次要排序。
        List<Displacement> sortedDisplacements = displacements.OrderBy(p => p.XPosition).ThenBy(p => p.YPosition).ToList();

        // 假设是 N x N 的网格
        int N = (int)Math.Sqrt(sortedDisplacements.Count);
        int NN = N;

        // 声明 2D 数组
        double[,] displacementField = new double[N, NN];

        // 加载数据
        for (int i = 0; i < sortedDisplacements.Count; i++)
        {
            // 为每个点计算它在 N x N 网格中的目标坐标 (col, row)
            int col = i % N;
            int row = i / N;
            // Sorting is by X and then Y, so the first N points share the smallest X: row follows X
            // and col follows Y, when each X value holds exactly N points.
            displacementField[row, col] = sortedDisplacements[i].Deflection;
        }

        // 定义一些必要的物理和几何参数
        double E = 2.1E11; // 弹性模量 (Pa)
        double nu = 0.3;  // 泊松比
        double t = 0.1;   // 板子厚度 (m)
        // With E = 2.1e11, t = 0.1 and nu = 0.3, D = 2.1e8 / 10.92, which is about 1.923e7 N·m.
        double D = E * Math.Pow(t, 3) / (12 * (1 - Math.Pow(nu, 2))); // 板子的抗弯刚度

        // 初始化弯矩场和扭矩场
        double[,] kx = new double[N, NN];
        double[,] ky = new double[N, NN];
        double[,] kxy = new double[N, NN];

        // 网格间距
        double delta = 1;

        // 计算每个内部点的曲率和弯矩
        for (int i = 1; i < N - 1; i++)
        {
            // Only interior nodes are computed. Edge nodes stay 0 and are logged as 0, and a grid
            // smaller than 3x3 produces no moments at all.
            for (int j = 1; j < NN - 1; j++)
            {
                // 中心二阶中心差分计算二阶偏导数
                double wxx = (displacementField[i + 1, j] - 2 * displacementField[i, j] + displacementField[i - 1, j]) / Math.Pow(delta, 2);
                double wyy = (displacementField[i, j + 1] - 2 * displacementField[i, j] + displacementField[i, j - 1]) / Math.Pow(delta, 2);
                // This is the cross derivative from the four diagonal neighbours, with a 4·delta²
                // denominator because the spacing is 2·delta in each direction.
                double wxy = (displacementField[i + 1, j + 1] - displacementField[i + 1, j - 1] - displacementField[i - 1, j + 1] + displacementField[i - 1, j - 1]) / (4 * Math.Pow(delta, 2));

                kx[i, j] = -D * (wxx + nu * wyy);
                ky[i, j] = -D * (wyy + nu * wxx);
                // The twisting moment uses (1 - nu), which is 0.7 here.
                kxy[i, j] = -D * (1 - nu) * wxy;
            }
        }

        // 打印计算结果
        for (int i = 0; i < N; i++)
        {
            for (int j = 0; j < NN; j++)
            {
                Debug.Log($"弯矩 Mx({i},{j}) = {kx[i, j]}");
                Debug.Log($"弯矩 My({i},{j}) = {ky[i, j]}");
                Debug.Log($"扭矩 Mxy({i},{j}) = {kxy[i, j]}");
            }
        }
    }

    // 定义一个结构体用于存储节点数据
    public struct Displacement
    {
        public double XPosition;
        public double YPosition;
        public double Deflection;
    }
}
