// Stand-in for the NPBehave behaviour-tree library (the fork whose nodes report to a running tree):
// the node base, the action with its results, a sequence that runs its children in order, and the
// tree root that starts them. Only what the skill nodes and their runner call is here.
using System.Collections.Generic;

namespace NPBehave
{
    public abstract class Node
    {
        /// <summary>
        /// The tree the node runs in; set for the whole graph when the tree is built.
        /// </summary>
        public RuntimeTree OwnerRuntimeTree { get; private set; }

        public Container ParentNode { get; private set; }

        public bool IsActive { get; private set; }

        public virtual void SetRoot(RuntimeTree tree, Container parent)
        {
            this.OwnerRuntimeTree = tree;
            this.ParentNode = parent;
        }

        /// <summary>
        /// Starts the node, or enters it again when it reported a result without stopping.
        /// </summary>
        public void Start()
        {
            this.IsActive = true;
            this.DoStart();
        }

        /// <summary>
        /// Asks an active node to stop; it reports failure to its parent.
        /// </summary>
        public void Stop()
        {
            if (this.IsActive)
            {
                this.DoStop();
            }
        }

        protected abstract void DoStart();

        protected virtual void DoStop()
        {
            this.Stopped(false);
        }

        /// <summary>
        /// The node is done; its parent goes on.
        /// </summary>
        protected void Stopped(bool success)
        {
            if (!this.IsActive)
            {
                return;
            }
            this.IsActive = false;
            this.ParentNode?.ChildStopped(this, success);
        }

        /// <summary>
        /// The node hands a result on but stays active, so its parent can enter it again.
        /// </summary>
        protected void Yielded(bool success)
        {
            if (this.IsActive)
            {
                this.ParentNode?.ChildYielded(this, success);
            }
        }
    }

    public abstract class Task : Node
    {
    }

    public abstract class Action : Task
    {
        public enum Result
        {
            SUCCESS,
            FAILED,
            BLOCKED,
            PROGRESS,
        }
    }

    public abstract class Container : Node
    {
        public abstract void ChildStopped(Node child, bool succeeded);

        public virtual void ChildYielded(Node child, bool succeeded)
        {
            this.ChildStopped(child, succeeded);
        }
    }

    /// <summary>
    /// Runs its children in order and fails at the first that fails. A child that yields success
    /// without stopping becomes the head of a loop: once the children after it are done, it is
    /// entered again, and when it yields failure the loop, and the sequence, end with success.
    /// </summary>
    public class Sequence : Container
    {
        public readonly List<Node> Children = new List<Node>();

        private int index;
        private int loopHead;
        private bool stoppingHead;

        public override void SetRoot(RuntimeTree tree, Container parent)
        {
            base.SetRoot(tree, parent);
            foreach (Node child in this.Children)
            {
                child.SetRoot(tree, this);
            }
        }

        protected override void DoStart()
        {
            this.index = -1;
            this.loopHead = -1;
            this.Next();
        }

        private void Next()
        {
            if (++this.index < this.Children.Count)
            {
                this.Children[this.index].Start();
            }
            else
            {
                this.EndPass(true);
            }
        }

        private void EndPass(bool success)
        {
            if (this.loopHead < 0)
            {
                this.Stopped(success);
                return;
            }
            this.index = this.loopHead;
            this.Children[this.index].Start();
        }

        public override void ChildStopped(Node child, bool succeeded)
        {
            if (!this.IsActive || this.stoppingHead)
            {
                return;
            }
            if (succeeded)
            {
                this.Next();
            }
            else
            {
                this.EndPass(false);
            }
        }

        public override void ChildYielded(Node child, bool succeeded)
        {
            if (!this.IsActive)
            {
                return;
            }
            if (succeeded)
            {
                this.loopHead = this.index;
                this.Next();
                return;
            }
            this.loopHead = -1;
            this.stoppingHead = true;
            child.Stop();
            this.stoppingHead = false;
            this.Stopped(true);
        }

        protected override void DoStop()
        {
            Node active = this.index >= 0 && this.index < this.Children.Count ? this.Children[this.index] : null;
            this.Stopped(false);
            active?.Stop();
        }
    }

    /// <summary>
    /// The root of a running tree: starts its main node and tells Finished when it is done or
    /// stopped.
    /// </summary>
    public class RuntimeTree : Container
    {
        public Node MainNode;

        public bool IsRunning => this.IsActive;

        public event System.Action<bool> Finished;

        public void Build(Node main)
        {
            this.MainNode = main;
            this.SetRoot(this, null);
            main.SetRoot(this, this);
        }

        protected override void DoStart()
        {
            this.MainNode.Start();
        }

        protected override void DoStop()
        {
            this.Stopped(false);
            this.MainNode.Stop();
            this.Finished?.Invoke(false);
        }

        public override void ChildStopped(Node child, bool succeeded)
        {
            if (!this.IsActive)
            {
                return;
            }
            this.Stopped(succeeded);
            this.Finished?.Invoke(succeeded);
        }
    }
}
