using System;
using System.Drawing;
using System.Windows.Forms;
using App.Registration;

namespace CADImport
{
    /// <summary>
    /// Элемент управления, показывающий чертеж его рисовальщиком: при первом выводе чертеж вписывается в элемент,
    /// затем выводится с текущей матрицей отрисовки; на нем рисуются знаки привязки чертежа. При первом появлении
    /// элемента в программе библиотека регистрируется по данным реестра (Protection.Register) и, пока она
    /// не зарегистрирована, показывается окно регистрации.
    /// </summary>
    public class CADPictureBox : Control
    {
        private static bool registrationChecked;
        private CADImage image;
        private bool fitted;

        public CADPictureBox()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw, true);
        }

        /// <summary>
        /// Показываемый чертеж (фон элемента - цвет фона чертежа)
        /// </summary>
        public CADImage Image
        {
            get { return image; }
            set
            {
                if (image != null)
                    image.snapControl = null;
                image = value;
                if (image != null)
                {
                    image.snapControl = this;
                    BackColor = image.BackgroundColor;
                }
                fitted = false;
                Invalidate();
            }
        }

        /// <summary>
        /// Новые линии рисуются только горизонтально или вертикально
        /// </summary>
        public bool Ortho { get; set; }

        /// <summary>
        /// Вписывает чертеж в элемент при следующем выводе
        /// </summary>
        public void FitToWindow()
        {
            fitted = false;
            Invalidate();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (registrationChecked)
                return;
            registrationChecked = true;
            Protection.Register(this);
            if (!Protection.Registered)
                BeginInvoke((MethodInvoker)delegate
                {
                    using (RegistrationForm form = new RegistrationForm())
                        form.ShowDialog(FindForm());
                });
        }

        protected override void OnResize(EventArgs e)
        {
            fitted = false;
            base.OnResize(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (image == null)
                return;
            image.Draw(e.Graphics, fitted ? RectangleF.Empty : (RectangleF)ClientRectangle);
            fitted = true;
            image.snapModule.RefreshTrace(this);
        }
    }
}
