/*
 * Builds a GLSL program from one text stream that is split by "[vertex]" and "[fragment]" marker
 * lines, then compiles both stages and links them. Compile failures are reported through
 * ResourceContext.OutputError, and linking goes ahead anyway. Uniform locations are looked up on
 * first use and cached by name. Bind must make the program current before any SetParam call,
 * because glUniform writes to the program in use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing.Imaging;
using System.IO;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace TiltedEngine.Drawing
{
    public class Shader : IDisposable
    {
        int shdr, zf, zv;

        Dictionary<string, int> paramPositions;

        public Shader(string name, StreamReader str)
        {
            StringBuilder sbZv = new StringBuilder();
            StringBuilder sbZf = new StringBuilder();

            int type = 0;
            string line;

            while (!str.EndOfStream)
            {
                line = str.ReadLine();

                // Marker lines switch the target stage and are not copied. Lines before the first
                // marker are dropped, and a repeated marker keeps appending to the same stage.
                switch (line)
                {
                    case "[vertex]": type = 1; continue;
                    case "[fragment]": type = 2; continue;
                }

                if (type == 1) sbZv.AppendLine(line);
                else if (type == 2) sbZf.AppendLine(line);
            }

            zv = GL.CreateShader(ShaderType.VertexShader);
            zf = GL.CreateShader(ShaderType.FragmentShader);

            GL.ShaderSource(zv, sbZv.ToString());
            GL.ShaderSource(zf, sbZf.ToString());

            GL.CompileShader(zv);
            GL.CompileShader(zf);
            
            int status;

            GL.GetShader(zv, ShaderParameter.CompileStatus, out status);
            if (status == 0) OutputShaderError(name + " - vertex", zv);

            GL.GetShader(zf, ShaderParameter.CompileStatus, out status);
            if (status == 0) OutputShaderError(name + " - fragment", zf);

            shdr = GL.CreateProgram();
            GL.AttachShader(shdr, zv);
            GL.AttachShader(shdr, zf);
            GL.LinkProgram(shdr);

            paramPositions = new Dictionary<string, int>();
        }

        private static void OutputShaderError(string name, int shdr)
        {
            string infoLog;
            GL.GetShaderInfoLog(shdr, out infoLog);

            ResourceContext.OutputError("SHADER ERROR", name + ":\n" + infoLog);
        }

        /// <summary>
        /// Setting shdr to zero makes a second Dispose do nothing.
        /// </summary>
        public void Dispose()
        {
            if(shdr != 0)
            {
                GL.DetachShader(shdr, zv);
                GL.DetachShader(shdr, zf);
                GL.DeleteShader(zv);
                GL.DeleteShader(zf);
                GL.DeleteProgram(shdr);

                shdr = 0;
            }
        }

        public void Bind()
        {
            GL.UseProgram(shdr);
        }

        public static void Unbind()
        {
            GL.UseProgram(0);
        }

        /// <summary>
        /// A name the program lacks caches the -1 location returned by GetUniformLocation, and
        /// OpenGL ignores uniform calls at -1, so such names set nothing.
        /// </summary>
        private int GetParamPos(string param)
        {
            int value;
            if(!paramPositions.TryGetValue(param, out value))
            {
                value = GL.GetUniformLocation(shdr, param);
                paramPositions.Add(param, value);
            }

            return value;
        }

        public void SetParam(string param, float value)
        {
            int pos = GetParamPos(param);
            GL.Uniform1(pos, value);
        }

        public void SetParam(string param, Vector2 value)
        {
            int pos = GetParamPos(param);
            GL.Uniform2(pos, value);
        }

        /// <summary>
        /// Flattens the vectors into x, y, z triples. Two vectors give a six-float array, uploaded
        /// as a vec3 array of length 2.
        /// </summary>
        public void SetParam(string param, Vector3[] values)
        {
            float[] f = new float[values.Length * 3];

            for (int i = 0; i < values.Length; i++)
            {
                f[i * 3] = values[i].X;
                f[i * 3 + 1] = values[i].Y;
                f[i * 3 + 2] = values[i].Z;
            }

            int pos = GetParamPos(param);
            GL.Uniform3(pos, values.Length, f);
        }
    }
}
