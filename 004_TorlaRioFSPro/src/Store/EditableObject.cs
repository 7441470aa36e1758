/*
 * Pairs an original value with an optional working copy. Current reads the copy when one exists,
 * and Commit runs the subclass's OnCommit only in that case.
 */
namespace TorlaRio.FSPro.Store
{
  public abstract class EditableObject<T>
  {
    public T Original { get; set; }

    public T Copy { get; set; }

    public T Current
    {
      get => (object) this.Copy == null ? this.Original : this.Copy;
      set
      {
        if ((object) this.Copy != null)
          return;
        this.Original = value;
      }
    }

    public void Commit()
    {
      if ((object) this.Copy == null)
        return;
      this.OnCommit();
    }

    protected abstract void OnCommit();
  }
}
