/*
 * Shows a drawing's blocks and entities as a checkbox tree and toggles their visibility. When the
 * form is shown, a background thread builds a "Blocks" group and an "Entities" group under the
 * designer's "Drawing" root. Every UI change from that thread goes through Invoke, and a progress
 * bar advances by collection counts. Checking a node maps it back to the drawing, by node name for
 * the groups or by the handle in Tag otherwise. It then sets Visibility on that item and on its
 * descendants and invalidates DrawTarget. The updateIsBusy flag stops the AfterCheck events raised
 * by these programmatic changes from starting nested updates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CADImport.FaceModule;
using CADImport.RasterImage;

namespace CADImport
{
	/// <summary>
	/// Form that shows the blocks and entities of a drawing as a tree with visibility check boxes.
	/// </summary>
	public class CADTreeView : System.Windows.Forms.Form
	{
		/// <summary>
		/// Matches eh, so node creation can be passed to Invoke and run on the UI thread from the
		/// loader thread.
		/// </summary>
		private delegate TreeNode AddNodeHandler(object tag, string name, string text, bool visible, TreeNode parent);
		private delegate void ProgressHandler(int count);

		private CADImage cadImage = null;
		private Control drawTarget = null;
		/// <summary>
		/// True while the tree loads or visibility is propagated. updateEntityVisibility returns at
		/// once while it is set.
		/// </summary>
		private bool updateIsBusy = false;

		private System.Threading.Thread loadThread = null;
		/// <summary>
		/// Used as the progress bar maximum. The Image setter adds to it on every assignment, and
		/// FormClosing sets it back to 0.
		/// </summary>
		private int entityCount = 0;
		private AddNodeHandler handler;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		private System.Windows.Forms.ToolStripProgressBar entityProgressBar;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TreeView entityTree;

		/// <summary>
		/// CADImage target
		/// </summary>
		public CADImage Image
		{
			get { return cadImage; }
			set
			{
				cadImage = value;
				if (cadImage != null)
				{
					// Counts only entities held in blocks. Progress steps that would pass this
					// maximum are dropped by addProgressStep.
					for (int i = 0; i < cadImage.Converter.Blocks.Count; i++)
					{
						entityCount += cadImage.Converter.Blocks[i].Entities.Count;
					}
				}
			}
		}

		/// <summary>
		/// Reference to a control that uses a CADImage
		/// that need to be updated after a drawing is modified
		/// </summary>
		public Control DrawTarget
		{
			get { return drawTarget; }
			set { drawTarget = value; }
		}


		/// <summary>
		/// Create a new CADTreeView
		/// </summary>
		public CADTreeView()
		{
			InitializeComponent();

			handler = new AddNodeHandler(eh);
		}

		/// <summary>
		/// Creates a node from the given tag, name, text and checked state and appends it to
		/// parent. Callers reach it through Invoke(handler, ...).
		/// </summary>
		TreeNode eh(object tag, string name, string text, bool visible, TreeNode parent)
		{
			TreeNode node = new TreeNode();
			node.Tag = tag;
			node.Name = name;
			node.Checked = visible;
			node.Text = text;

			parent.Nodes.Add(node);
			return node;
		}

		private void refreshEntitiesTree(CADImage image)
		{
			// Runs on the loader thread. tnc holds the children of the "Drawing" root.
			TreeNodeCollection tnc = entityTree.Nodes[0].Nodes;
			Invoke(new MethodInvoker(tnc.Clear)); //clear all data

			if (image == null || image is CADRasterImage) return;

			updateIsBusy = true;

			// Order matters: "Blocks" becomes tnc[0] and "Entities" becomes tnc[1]. The "Drawing"
			// case of updateEntityVisibility relies on these indexes.
			Invoke(handler, new object[] { null, "Blocks", "Blocks", true, entityTree.Nodes[0] });
			Invoke(handler, new object[] { null, "Entities", "Entities", true, entityTree.Nodes[0] });

			fillBlockNode(image.Converter.Blocks, tnc[0]);
			fillEntityNode(image.Converter.Entities, tnc[1]);

			updateIsBusy = false;
		}

		private void fillEntityNode(CADEntity entity, TreeNode root)
		{
			if (entity == null) return;
			// Entity nodes carry the entity Handle in Tag and a null Name. Inserts, ACIS and proxy
			// nodes are then renamed "INSERT", "ACIS" or "PROXY". The default case of
			// updateEntityVisibility finds entities by this handle.
			TreeNode node = Invoke(handler, new object[] { entity.Handle, null, CADImportFace.SetName(entity), entity.Visibility, root }) as TreeNode;

			if (entity is CADInsert)
			{
				node.Name = "INSERT";
				// An insert's children are its attributes, then its block's entities. So a block's
				// entities appear under every insert that references that block.
				fillEntityNode((CADInsert)entity, node);
			}

			if (entity is CADACISEntity)
			{
				node.Name = "ACIS";
				CADACISEntity en = (CADACISEntity)entity;
				fillEntityNode(en.aik, node);
			}

			if (entity is CADProxy)
			{
				node.Name = "PROXY";
				CADProxy en = (CADProxy)entity;
				fillEntityNode(en.Entities, node);
			}
		}

		/// <summary>
		/// Increments only if the result stays within Maximum; a step that would overshoot is
		/// dropped whole. For example, value 90, maximum 100 and step 20 leave the bar at 90.
		/// </summary>
		private void addProgressStep(int step)
		{
			if (entityProgressBar.Value + step <= entityProgressBar.Maximum)
				entityProgressBar.Increment(step);
		}

		private void fillEntityNode(CADEntityCollection entities, TreeNode root)
		{
			// Collections over 50000 entities get no nodes and add no progress step.
			if (entities.Count > 50000) return;

			foreach (CADEntity entity in entities)
				fillEntityNode(entity, root);

			// The step is the collection's count and is added after its children are built. So
			// nested collections, such as insert blocks, add their counts again.
			Invoke(new ProgressHandler(this.addProgressStep), new object[] { entities.Count });
		}

		private void fillEntityNode(CADInsert iref, TreeNode root)
		{
			if (iref != null)
			{
				if (iref.Attribs != null && iref.Attribs.Count > 0)
					fillEntityNode(iref.Attribs, root);

				if (iref.Block != null)
					fillEntityNode(iref.Block.Entities, root);
			}
		}

		private void fillBlockNode(CADEntityCollection blocks, TreeNode root)
		{
			CADBlock block;
			TreeNode node = null;
			for (int i = 0; i < blocks.Count; i++)
			{
				block = (CADBlock)blocks[i];
				// Block nodes are named "BLOCK" and hold the block handle in Tag, which the
				// default case uses to find the block.
				node = Invoke(handler, new object[] { block.Handle, "BLOCK", block.Name, block.Visibility, root }) as TreeNode;
                if (block.Name.ToUpper() == CADConst.bmr ||
                    block.Name.ToUpper() == CADConst.bmt)
                {
					// ForeColor is set through Invoke because this code runs on the loader thread.
					Invoke(new MethodInvoker(delegate { node.ForeColor = Color.Red; }));
				};

				if (block.Entities != null && block.Entities.Count > 0)
					fillEntityNode(block.Entities, node);
			}

			Invoke(new ProgressHandler(this.addProgressStep), new object[] { blocks.Count });
		}

		#region UpdateEntityTree

		/// <summary>
		/// Maps entities[i] to root.Nodes[skip + i], relying on the loader's build order. For
		/// example, an insert with 2 attributes and a 3-entity block maps the attributes to nodes
		/// 0–1 and the block entities to nodes 2–4. A root without children stops the walk.
		/// </summary>
		private void updateEntityNodesVisibility(CADEntityCollection entities, TreeNode root, int skip, bool visible)
		{
			root.Checked = visible;
			if (entities == null) return;
			if (root.Nodes == null || root.Nodes.Count == 0) return;
			for (int i = 0; i < entities.Count; i++)
				if (skip + i < root.Nodes.Count)
					updateEntityNodesVisibility(entities[i], root.Nodes[skip + i], visible);
		}

		private void updateEntityNodesVisibility(CADInsert iref, TreeNode root, bool visible)
		{
			if (iref != null)
			{
				// The attribute count becomes the offset for the block entities, matching the
				// order in which fillEntityNode(CADInsert, ...) built the nodes.
				int skip = 0;
				if (iref.Attribs != null && iref.Attribs.Count > 0)
				{
					updateEntityNodesVisibility(iref.Attribs, root, 0, visible);
					skip = iref.Attribs.Count;
				}

				if (iref.Block != null)
					updateEntityNodesVisibility(iref.Block.Entities, root, skip, visible);
			}
		}
		
		/// <summary>
		/// Sets the entity's Visibility and its node's check state, then descends into insert, ACIS
		/// and proxy children in the same shapes the loader used.
		/// </summary>
		private void updateEntityNodesVisibility(CADEntity entity, TreeNode root, bool visible)
		{
			if (entity == null) return;
			entity.Visibility = visible;
			root.Checked = visible;

			if (entity is CADInsert)
				updateEntityNodesVisibility(entity as CADInsert, root, visible);

			if (entity is CADACISEntity)
			{
				CADACISEntity en = (CADACISEntity)entity;
				updateEntityNodesVisibility(en.aik, root, 0, visible);
			}

			if (entity is CADProxy)
			{
				CADProxy en = (CADProxy)entity;
				updateEntityNodesVisibility(en.Entities, root, 0, visible);
			}

		}

		private void updateBlockNodesVisibility(CADBlock block, TreeNode root, bool visible)
		{
			block.Visibility = visible;
			root.Checked = visible;
			updateEntityNodesVisibility(block.Entities, root, 0, visible);
		}

		/// <summary>
		/// Returns true when it bails out because an update or load is already active, and false
		/// after finishing. Setting Checked on descendants raises AfterCheck again, but those
		/// nested calls return at once.
		/// </summary>
		private bool updateEntityVisibility(TreeNode node, CADImage image)
		{
			if (updateIsBusy) return updateIsBusy;
			updateIsBusy = true;

			string s = node.Name;

			switch (s)
			{
				case "Blocks":
					{
						for (int i = 0; i < image.Converter.Blocks.Count; i++)
						{
							// Blocks[i] corresponds to the group's i-th child, as added by
							// fillBlockNode.
							updateBlockNodesVisibility(image.Converter.Blocks[i] as CADBlock, node.Nodes[i], node.Checked);
						}
						break;
					}

				case "Entities":
					{
						updateEntityNodesVisibility(image.Converter.Entities, node, 0, node.Checked);
						break;
					}

				case "Drawing":
					{
						for (int i = 0; i < image.Converter.Blocks.Count; i++)
						{
							// Assumes the loader has added both group nodes, with "Blocks" at
							// Nodes[0] and "Entities" at Nodes[1].
							updateBlockNodesVisibility(image.Converter.Blocks[i] as CADBlock, node.Nodes[0].Nodes[i], node.Checked);
						}

						updateEntityNodesVisibility(image.Converter.Entities, node.Nodes[1], 0, node.Checked);
						break;
					}

				default:

					if (node.Tag != null)
					{
						// Block and entity nodes hold a ulong handle in Tag; the group nodes, with
						// a null Tag, are handled above.
						ulong handle = (ulong)node.Tag;

						if (node.Name == "BLOCK")
						{
							CADBlock block = image.Converter.Blocks[handle] as CADBlock;
							if (block == null) break;

							updateBlockNodesVisibility(block, node, node.Checked);
						}
						else
						{
							// Searches the top-level entities first, then each block in order,
							// stopping at the first match. A null result leaves everything
							// unchanged.
							CADEntity entity = image.Converter.Entities[handle];

							if (entity == null)
								for (int i = 0; i < image.Converter.Blocks.Count; i++)
								{
									entity = image.Converter.Blocks[i].Entities[handle];
									if (entity != null)
										break;
								}

							updateEntityNodesVisibility(entity, node, node.Checked);
						}
					}


					break;
			}

			updateIsBusy = false;
			return updateIsBusy;
		}

		#endregion

		private void loadEntities(object image)
		{
			refreshEntitiesTree(image as CADImage);
		}

		private void CADTreeView_Shown(object sender, EventArgs e)
		{
			if (Image != null)
			{
				entityProgressBar.Maximum = entityCount;

				if (loadThread == null) loadThread = new System.Threading.Thread(loadEntities);
				loadThread.IsBackground = true;
				// The thread is marked background so it does not keep the process alive. Loading
				// off the UI thread keeps the form responsive while nodes are added.
				loadThread.Start(Image);
			}
		}

		private void entityTree_AfterCheck(object sender, TreeViewEventArgs e)
		{
			if (!updateEntityVisibility(e.Node, Image))
			{
				// Redraws only after a completed update, not for the nested events raised by the
				// update's own Checked changes.
				if (DrawTarget != null) DrawTarget.Invalidate();
			}
		}

		private void CADTreeView_FormClosing(object sender, FormClosingEventArgs e)
		{
			try
			{
				// Stops a load still in progress, and any exception it throws is ignored. The
				// finally block resets the thread field, the tree and the count.
				if (loadThread != null) loadThread.Abort();
			}
			catch (System.Exception) { }
			finally
			{
				loadThread = null;
				entityTree.Nodes.Clear();
				entityCount = 0;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			TreeNode treeNode1 = new TreeNode("Drawing");
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.entityProgressBar = new System.Windows.Forms.ToolStripProgressBar();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.entityTree = new System.Windows.Forms.TreeView();
			this.tableLayoutPanel1.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.Controls.Add(this.statusStrip1, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 0, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 91.22137F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 8.778625F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(284, 262);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// statusStrip1
			// 
			this.statusStrip1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.entityProgressBar});
			this.statusStrip1.Location = new System.Drawing.Point(0, 238);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(284, 24);
			this.statusStrip1.TabIndex = 0;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(53, 19);
			this.toolStripStatusLabel1.Text = "Loading:";
			// 
			// entityProgressBar
			// 
			this.entityProgressBar.Name = "toolStripProgressBar1";
			this.entityProgressBar.Size = new System.Drawing.Size(100, 18);
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(3, 3);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Panel1Collapsed = true;
			this.splitContainer1.Panel2.Controls.Add(this.entityTree);
			this.splitContainer1.Size = new System.Drawing.Size(278, 232);
			this.splitContainer1.SplitterDistance = 92;
			this.splitContainer1.TabIndex = 1;
			// 
			// entityTree
			// 
			this.entityTree.CheckBoxes = true;
			this.entityTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.entityTree.HideSelection = false;
			this.entityTree.HotTracking = true;
			this.entityTree.Location = new System.Drawing.Point(0, 0);
			this.entityTree.Name = "entityTree";
			treeNode1.Checked = true;
			treeNode1.Name = "Drawing";
			treeNode1.NodeFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			treeNode1.Text = "Drawing";
			this.entityTree.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1});
			this.entityTree.Size = new System.Drawing.Size(278, 232);
			this.entityTree.TabIndex = 0;
			this.entityTree.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.entityTree_AfterCheck);
			// 
			// CADTreeView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 262);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "CADTreeView";
			this.ShowInTaskbar = false;
			this.Text = "CADTreeView";
			this.Shown += new System.EventHandler(this.CADTreeView_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CADTreeView_FormClosing);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		
	}
}
