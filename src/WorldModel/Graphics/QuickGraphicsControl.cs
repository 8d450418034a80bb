/*
 * Draws a list of meshes with fixed-function lighting in a WinForms GL control and tracks the
 * polygon under the mouse. The constructor sets up GL state, the camera and the mouse handlers,
 * then starts a 10 ms timer whose invalidations make OnPaint call Render again and again. Render
 * uploads any dirty mesh buffers. When picking is possible it draws id colours unlit, reads the
 * pixel under the mouse into MouseOverPolygonId, then clears and draws the lit scene and swaps
 * buffers. A left mouse-up copies the hovered id into SelectedPolygonId, and both change events
 * are raised with null sender and arguments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using OpenGLTest3;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Vector3d = OpenGLTest3.Vector3d;
using System.Linq;
using System.Windows.Forms;

namespace WorldModel.Graphics
{
    public class QuickGraphicsControl : GLControl
    {
        /// <summary>
        /// Meshes are uploaded and drawn in the order they were added; in design mode this list
        /// stays null.
        /// </summary>
        private List<QuickMesh> Meshes;
        private IContainer components;
        private Timer timer1;

        /// <summary>
        /// The order matters: DesignMode is set before any GL call, the viewport and projection
        /// come from OnResize, and Meshes exists before the timer starts firing paints. In design
        /// mode the constructor returns early, so no GL state, camera or timer is set up.
        /// </summary>
        public QuickGraphicsControl()
        {
            InitializeComponent();
            
            DesignMode = LicenseManager.UsageMode == LicenseUsageMode.Designtime;
            if ( DesignMode ) return;

            VSync = true;
            // Runs the resize logic once so the viewport and projection matrix are set before the
            // first paint.
            OnResize( null );

            Meshes = new List<QuickMesh>();
            InitializeOpenGLSettings();
            InitializeCamera();
            InitializeMousePicking();

            // Each tick invalidates the control, roughly every 10 ms, and the resulting OnPaint
            // renders a frame; with VSync on, SwapBuffers paces those frames to the display.
            timer1.Enabled = true;
            timer1.Interval = 10;
            timer1.Tick += timer1_Tick;
        }

        private void timer1_Tick( object sender, EventArgs e )
        {
            if ( DesignMode ) return;
            Invalidate();
        }

        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public bool DesignMode { get; set; }

        protected override void OnPaint( PaintEventArgs e )
        {
            base.OnPaint( e );
            if ( DesignMode ) return;

            // Makes this control's context current before any GL call in Render.
            MakeCurrent();
            Render();
        }

        /// <summary>
        /// Ends the process when the driver reports an OpenGL major version below 3. Otherwise it
        /// enables depth testing, lighting and colour material and sets up one light.
        /// </summary>
        private void InitializeOpenGLSettings()
        {
            // With w = 0 the fixed-function pipeline treats Light0 as directional, shining along
            // +Z, rather than as a point light.
            float[] light_position =
            {
            0,0,10,0
            };

            GL.Enable( EnableCap.DepthTest );

            string vendor = GL.GetString( StringName.Vendor );
            string renderer = GL.GetString( StringName.Renderer );
            string shading = GL.GetString( StringName.ShadingLanguageVersion );
            string version = GL.GetString( StringName.Version );
            string extensionText = GL.GetString( StringName.Extensions );
            List<string> extensionList = extensionText.Split( new[] { " " }, StringSplitOptions.None ).ToList();

            int majorVersion = 0;
            int minorVersion = 0;
            int patch = 0;
            // A version string is "major.minor[.release] vendor-info", e.g. "4.6.0 Vendor" or
            // "4.5 (Compatibility Profile) Mesa 22.3.6"; the release number is optional.
            string[] versionNumbers = version.Split( ' ' )[ 0 ].Split( '.' );
            // int.Parse throws when the first word has no dot-separated numbers, and indexing
            // throws when the string has only one part; the patch number falls back to 0 when only
            // major.minor is given.
            majorVersion = int.Parse( versionNumbers[ 0 ] );
            minorVersion = int.Parse( versionNumbers[ 1 ] );
            patch = versionNumbers.Length > 2 ? int.Parse( versionNumbers[ 2 ] ) : 0;

            //validate
            var invalid = false;
            // Only the major number is checked, so 2.1 is rejected and 3.0 is accepted.
            if ( majorVersion < 3 )
            {
                invalid = true;
            }

            var message = "";
            if ( invalid )
            {
                message += string.Format( "The version of OpenGL supported by your graphics card is only {0}.{1}.{2}. You need at least 3.0.0 in order to run Alviria's World Model.{3}",
                                          majorVersion.ToString(),
                                          minorVersion.ToString(),
                                          patch.ToString(),
                                          Environment.NewLine );
            }

            if ( message.Length > 0 )
            {
                MessageBox.Show(
                    $"Fatal Error{Environment.NewLine}{Environment.NewLine}{message}{Environment.NewLine}You need to upgrade your graphics card to run Alviria's World Model.{Environment.NewLine}Closing the application." );
                // Application.Exit does nothing before the message loop starts, so the process ends
                // here, before the GL setup below runs on the old card.
                Environment.Exit( 1 );
            }

            /* Enable all of the features wes want */
            GL.Enable( EnableCap.ColorMaterial );
            // Normals are rescaled to unit length after the modelview transform, so the normals in
            // mesh buffers need not be unit length.
            GL.Enable( EnableCap.Normalize );
            GL.Enable( EnableCap.LineSmooth );
            GL.Enable( EnableCap.Lighting );
            GL.Enable( EnableCap.Light0 );

            /* Set lighting parameters */
            GL.Light( LightName.Light0, LightParameter.Position, light_position );
            // Ambient 0.2 plus diffuse 0.8 means a surface facing the light gets full intensity,
            // while one facing away still gets 20%.
            GL.Light( LightName.Light0, LightParameter.Ambient, new float[] { .2f, .2f, .2f, 1 } );
            GL.Light( LightName.Light0, LightParameter.Diffuse, new float[] { 0.8f, 0.8f, 0.8f, 1 } );
            GL.ClearColor( 0, 0, 0, 0 );
            GL.ShadeModel( ShadingModel.Smooth );
            GL.Material( MaterialFace.Front, MaterialParameter.Diffuse, new float[] { 0, 0, 1, 1 } );
            GL.Material( MaterialFace.Front, MaterialParameter.Ambient, new float[] { 0, 0, 0.5f, 1 } );
            GL.Material( MaterialFace.Front, MaterialParameter.Emission, new float[] { 0f, 0f, 0f, 1f } );
            // A zero specular term keeps surfaces matte, with no highlights.
            GL.Material( MaterialFace.Front, MaterialParameter.Specular, new float[] { 0, 0, 0, 1 } );
            // With ColorMaterial on, ambient and diffuse for both faces follow the current colour,
            // and the colour arrays in Render set that colour per vertex, so the vertex colours
            // override the blue front-face values above.
            GL.ColorMaterial( MaterialFace.FrontAndBack, ColorMaterialParameter.AmbientAndDiffuse );
        }

        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public Vector3 CameraPosition { get; set; }
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public Vector3 CameraLookAt { get; set; }
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public Vector3 CameraUp { get; set; }
        
        private void InitializeCamera()
        {
            // Puts the camera at (0, 1.8, 6), slightly above the origin and looking at it. That is
            // about 6.3 units away, inside the 1 to 64 depth range set in OnResize.
            CameraPosition = ( Vector3.UnitZ + Vector3.UnitY * .3f ) * 6;
            CameraLookAt = Vector3.Zero;
            CameraUp = Vector3.UnitY;
        }
        
        private void InitializeMousePicking()
        {
            // -1 marks no selection, no polygon under the mouse and no mouse position yet;
            // HasMouseCoordinates depends on this.
            SelectedPolygonId = -1;
            MouseOverPolygonId = -1;
            LastMouseX = -1;
            LastMouseY = -1;

            MouseMove += QuickGraphicsControl_MouseMove;
            MouseUp += QuickGraphicsControl_MouseUp;

        }

        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public int MouseOverPolygonId { get; private set; }
        public event EventHandler MouseOverPolygonChanged;

        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public int SelectedPolygonId { get; private set; }
        public event EventHandler SelectedPolygonChanged;

        /// <summary>
        /// Only the left button selects. The hovered id is copied even when it is -1, so clicking
        /// on background clears the selection, and the event fires only when the value actually
        /// changes.
        /// </summary>
        private void QuickGraphicsControl_MouseUp( object sender, MouseEventArgs e )
        {
            if ( e.Button != MouseButtons.Left ) return;
            if ( SelectedPolygonId != MouseOverPolygonId )
            {
                SelectedPolygonId = MouseOverPolygonId;
                SelectedPolygonChanged?.Invoke( null, null );
            }
        }

        private void QuickGraphicsControl_MouseMove( object sender, MouseEventArgs e )
        {
            // Only this handler updates the coordinates, so after the mouse leaves, picking keeps
            // sampling the last position.
            LastMouseX = e.X;
            LastMouseY = e.Y;
        }

        /// <summary>
        /// Sets a 45° vertical field of view with near and far planes at 1 and 64, so geometry
        /// outside that depth range is clipped. This method leaves the matrix mode on Projection,
        /// and Render switches to Modelview each frame.
        /// </summary>
        protected override void OnResize( EventArgs e )
        {
            base.OnResize( e );
            if ( DesignMode ) return;

            MakeCurrent();
            GL.Viewport( Size );

            float aspect_ratio = Width / (float)Height;
            Matrix4 perspective = Matrix4.CreatePerspectiveFieldOfView( MathHelper.PiOver4, aspect_ratio, 1, 64 );
            GL.MatrixMode( MatrixMode.Projection );
            GL.LoadMatrix( ref perspective );
        }

        /// <summary>
        /// With the list empty, Render returns before clearing or swapping, so no new frame is
        /// drawn until a mesh is added.
        /// </summary>
        public void ClearMeshes()
        {
            Meshes.Clear();
        }

        public void AddMesh( QuickMesh mesh )
        {
            // Nothing prevents duplicates; a mesh added twice is uploaded and drawn twice per
            // frame.
            Meshes.Add( mesh );
        }

        private int LastMouseX { get; set; }
        private int LastMouseY { get; set; }
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public bool HasMouseCoordinates { get { return LastMouseX >= 0 && LastMouseY >= 0; } }

        /// <summary>
        /// Runs in this order: upload dirty buffers, do the optional id pass for picking, clear and
        /// draw the lit pass, swap, then raise the hover event and check GL errors. The id pass
        /// must come before the visible clear, since that clear erases the id image.
        /// </summary>
        private void Render()
        {
            if ( DesignMode ) return;
            // With no meshes, nothing is cleared or swapped and MouseOverPolygonId is left as it
            // was.
            if ( !Meshes.Any() ) return;

            bool mouseOverPolygonChanged = false;
            MakeCurrent();

            // Camera Position
            Matrix4 lookat = Matrix4.LookAt( CameraPosition, CameraLookAt, CameraUp );
            GL.MatrixMode( MatrixMode.Modelview );
            GL.LoadMatrix( ref lookat );
            GL.PolygonMode( MaterialFace.FrontAndBack, PolygonMode.Fill );

            #region set vertexbuffer data

            // Hidden meshes are skipped here, so their dirty flags stay set and their data is
            // uploaded the first time they are visible.
            foreach ( QuickMesh mesh in Meshes )
            {
                if ( !mesh.IsVisible ) continue;

                if ( mesh.IsPositionBufferDirty )
                {
                    GL.BindBuffer( BufferTarget.ArrayBuffer, mesh.GlPositionsBufferId );
                    // BufferData reallocates the buffer with BuffersLogicalSize × 12 bytes, so
                    // only that many leading entries of the array are sent, even if the array is
                    // longer.
                    GL.BufferData(
                        BufferTarget.ArrayBuffer,
                        ( ( IntPtr )( mesh.BuffersLogicalSize * Vector3d.SizeInBytes ) ),
                        mesh.Positions,
                        BufferUsageHint.StaticDraw );

                    int bufferSize;
                    GL.GetBufferParameter( BufferTarget.ArrayBuffer, BufferParameterName.BufferSize, out bufferSize );
                    // Reading back the buffer size confirms the driver allocated what was asked
                    // for; on a mismatch an exception is thrown and the dirty flag stays set.
                    if ( bufferSize != ( mesh.BuffersLogicalSize * Vector3d.SizeInBytes ) )
                    {
                        throw new Exception( $"Buffer failed to copy. {bufferSize} != {mesh.Positions.Length * Vector3d.SizeInBytes}" );
                    }

                    mesh.IsPositionBufferDirty = false;
                }

                if ( mesh.IsNormalBufferDirty )
                {
                    GL.BindBuffer( BufferTarget.ArrayBuffer, mesh.GlNormalsBufferId );
                    GL.BufferData(
                        BufferTarget.ArrayBuffer,
                        ( IntPtr )( mesh.BuffersLogicalSize * Vector3d.SizeInBytes ),
                        mesh.Normals,
                        BufferUsageHint.StaticDraw );

                    int bufferSize;
                    GL.GetBufferParameter( BufferTarget.ArrayBuffer, BufferParameterName.BufferSize, out bufferSize );
                    if ( bufferSize != ( mesh.BuffersLogicalSize * Vector3d.SizeInBytes ) )
                    {
                        throw new Exception( $"Buffer failed to copy. {bufferSize} != {mesh.Normals.Length * Vector3d.SizeInBytes}" );
                    }

                    mesh.IsNormalBufferDirty = false;
                }

                if ( mesh.IsColorBufferDirty )
                {
                    GL.BindBuffer( BufferTarget.ArrayBuffer, mesh.GlColorsBufferId );
                    // Colours take 4 bytes per vertex, one unsigned byte for each of R, G, B and
                    // A.
                    GL.BufferData(
                        BufferTarget.ArrayBuffer,
                        ( IntPtr )( mesh.BuffersLogicalSize * GLColorRgbaUbyte.SizeInBytes ),
                        mesh.Colors,
                        BufferUsageHint.StaticDraw );

                    int bufferSize;
                    GL.GetBufferParameter( BufferTarget.ArrayBuffer, BufferParameterName.BufferSize, out bufferSize );
                    if ( bufferSize != ( mesh.BuffersLogicalSize * GLColorRgbaUbyte.SizeInBytes ) )
                    {
                        throw new Exception( $"Buffer failed to copy. {bufferSize} != {mesh.Colors.Length * GLColorRgbaUbyte.SizeInBytes}" );
                    }

                    mesh.IsColorBufferDirty = false;
                }

                if ( mesh.IsElementBufferDirty )
                {
                    GL.BindBuffer( BufferTarget.ElementArrayBuffer, mesh.GlElementsBufferId );
                    // Index data is sized by the same logical count at four bytes per uint index.
                    GL.BufferData( BufferTarget.ElementArrayBuffer,
                        ( IntPtr )( mesh.BuffersLogicalSize * sizeof( UInt32 ) ),
                        mesh.Elements,
                        BufferUsageHint.StaticDraw );

                    int bufferSize;
                    GL.GetBufferParameter( BufferTarget.ElementArrayBuffer, BufferParameterName.BufferSize, out bufferSize );
                    if ( bufferSize != ( mesh.BuffersLogicalSize * sizeof( UInt32 ) ) )
                    {
                        throw new Exception( $"Buffer failed to copy. {bufferSize} != {mesh.Elements.Length * sizeof( UInt32 )}" );
                    }

                    mesh.IsElementBufferDirty = false;
                }

                if ( mesh.IsPolygonIdBufferDirty )
                {
                    GL.BindBuffer( BufferTarget.ArrayBuffer, mesh.GlPolygonIdsBufferId );
                    // Polygon ids are stored as 4-byte RGBA colours per vertex, so this upload is
                    // sized like the colour buffer.
                    GL.BufferData(
                        BufferTarget.ArrayBuffer,
                        ( IntPtr )( mesh.BuffersLogicalSize * GLColorRgbaUbyte.SizeInBytes ),
                        mesh.PolygonIds,
                        BufferUsageHint.StaticDraw );

                    int bufferSize;
                    GL.GetBufferParameter( BufferTarget.ArrayBuffer, BufferParameterName.BufferSize, out bufferSize );
                    if ( bufferSize != ( mesh.BuffersLogicalSize * GLColorRgbaUbyte.SizeInBytes ) )
                    {
                        throw new Exception( $"Buffer failed to copy. {bufferSize} != {mesh.Colors.Length * GLColorRgbaUbyte.SizeInBytes}" );
                    }

                    mesh.IsPolygonIdBufferDirty = false;
                }

                // GL keeps an error flag until it is read, so this check also catches errors from
                // any earlier GL call, not just the uploads; a failure ends Render with an
                // exception.
                ErrorCode error = GL.GetError();
                if ( error != ErrorCode.NoError )
                {
                    throw new Exception( "VBO Setup failed (Error: " + error + "). Attempting to continue." );
                }
            }


            #endregion


            // pick the polygon that is under the mouse
            if ( Meshes.Any( x => x.HasPolygonIds ) && HasMouseCoordinates )
            {
                // Lighting and a white clear are needed so every pixel holds exactly an id colour;
                // white reads back as 0xFFFFFF.
                GL.Disable( EnableCap.Lighting );
                GL.ClearColor( 1, 1, 1, 1 );
                GL.Clear( ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit );


                // The id pass is unlit, so it needs only positions and colours, not normals.
                GL.EnableClientState( ArrayCap.VertexArray );
                GL.EnableClientState( ArrayCap.ColorArray );

                // Only visible meshes with ids are drawn here, so meshes without ids leave no
                // depth; a polygon behind one of them can still be picked through it.
                foreach ( QuickMesh mesh in Meshes.Where( x => x.IsVisible && x.HasPolygonIds ) )
                {
                    GL.BindBuffer( BufferTarget.ArrayBuffer, mesh.GlPositionsBufferId );
                    // With a buffer bound, the last argument is a byte offset into that buffer,
                    // zero here, not a client memory pointer.
                    GL.VertexPointer( 3, QuickMesh.GlVertexPointerType, QuickMesh.GlVertexStride, IntPtr.Zero );

                    GL.BindBuffer( BufferTarget.ArrayBuffer, mesh.GlPolygonIdsBufferId );
                    GL.ColorPointer( 4, QuickMesh.GlColorPointerType, QuickMesh.GlColorStride, IntPtr.Zero );

                    GL.BindBuffer( BufferTarget.ElementArrayBuffer, mesh.GlElementsBufferId );
                    // The index count comes from the Elements array length, not from
                    // BuffersLogicalSize.
                    GL.DrawElements( QuickMesh.GlPrimitiveType, mesh.Elements.Length, QuickMesh.GlDrawElementsType, IntPtr.Zero );
                }

                Byte4 colors =
                    default( Byte4 );
                // Window y grows downward and GL y grows upward, so the row is flipped (row 0 at the
                // top is GL row Height - 1); this is
                // read before the visible clear wipes the id image. Only RGB is read, since the
                // framebuffer may have no alpha channel, so ids use the low three bytes and A stays 0.
                GL.ReadPixels( LastMouseX, Height - 1 - LastMouseY, 1, 1, PixelFormat.Rgb, PixelType.UnsignedByte, ref colors );
                // On little-endian hardware the id is R + G×256 + B×65536, so a pixel of (5, 1, 0)
                // gives id 261.
                uint id = colors.ToUInt32();
                // 0xFFFFFF, the background, becomes uint.MaxValue, which casts to -1, so empty space
                // reads as the same "none" value used for selection.
                int polygonId = ( int )( id == 0xFFFFFF ? uint.MaxValue : id );
                // The change is only flagged here; the event is raised after SwapBuffers.
                if ( polygonId != MouseOverPolygonId )
                {
                    MouseOverPolygonId = polygonId;
                    mouseOverPolygonChanged = true;
                }

                // Restores the client states and turns lighting back on so the visible pass starts
                // from the normal lit setup.
                GL.DisableClientState( ArrayCap.VertexArray );
                GL.DisableClientState( ArrayCap.ColorArray );
                GL.Enable( EnableCap.Lighting );
            }
            else
            {
                // Resets the hover id without setting the change flag, so MouseOverPolygonChanged
                // is not raised for this reset.
                MouseOverPolygonId = -1;
            }

            // The dark-grey clear also wipes the id image, so only the lit pass reaches the
            // screen.
            GL.ClearColor( 0.1f, 0.1f, 0.1f, 1.0f );
            GL.Clear( ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit );

            GL.EnableClientState( ArrayCap.VertexArray );
            GL.EnableClientState( ArrayCap.NormalArray );
            GL.EnableClientState( ArrayCap.ColorArray );

            foreach ( QuickMesh mesh in Meshes.Where( x => x.IsVisible ) )
            {
                GL.BindBuffer( BufferTarget.ArrayBuffer, mesh.GlPositionsBufferId );
                GL.VertexPointer( 3, QuickMesh.GlVertexPointerType, QuickMesh.GlVertexStride, IntPtr.Zero );
                GL.BindBuffer( BufferTarget.ArrayBuffer, mesh.GlNormalsBufferId );
                // NormalPointer takes no component count because normals always have three.
                GL.NormalPointer( QuickMesh.GlNormalPointerType, QuickMesh.GlNormalStride, IntPtr.Zero );
                GL.BindBuffer( BufferTarget.ArrayBuffer, mesh.GlColorsBufferId );
                GL.ColorPointer( 4, QuickMesh.GlColorPointerType, QuickMesh.GlColorStride, IntPtr.Zero );
                GL.BindBuffer( BufferTarget.ElementArrayBuffer, mesh.GlElementsBufferId );
                // Uses the same element buffer and count as the id pass, so both passes cover the
                // same geometry.
                GL.DrawElements( QuickMesh.GlPrimitiveType, mesh.Elements.Length, QuickMesh.GlDrawElementsType, IntPtr.Zero );
            }

            GL.DisableClientState( ArrayCap.VertexArray );
            GL.DisableClientState( ArrayCap.NormalArray );
            GL.DisableClientState( ArrayCap.ColorArray );
            // Shows the finished frame.
            SwapBuffers();


            if ( mouseOverPolygonChanged )
            {
                // Raised after the swap, so handlers read a MouseOverPolygonId that matches the
                // frame just shown.
                MouseOverPolygonChanged?.Invoke( null, null );
            }

            // Any GL error from the draw passes or the swap ends Render with an exception.
            var frameError = GL.GetError();
            if ( frameError != ErrorCode.NoError )
            {
                throw new Exception( "Error at Swapbuffers: " + frameError );
            }
        }

        /// <summary>
        /// components owns the timer, so disposing it also stops the repaint ticks.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Creates the timer inside the components container so Dispose releases it; the
        /// constructor enables it only after all the GL setup is done.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            timer1 = new Timer( components );
            SuspendLayout();
            AutoScaleDimensions = new SizeF( 6F, 13F );
            AutoScaleMode = AutoScaleMode.Font;
            Name = "QuickGraphicsControl";
            ResumeLayout( false );
        }
    }
}
