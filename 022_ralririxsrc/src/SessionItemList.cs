using System;
using System.Collections;

namespace ralririx.src
{
  /// <summary>
  /// A list of session items
  /// </summary>
  public class SessionItemList : System.Collections.ArrayList
  {
    /// <summary> reference to the ITimeLine, the main instance </summary>
    private ITimeLine m_iTimeLine;
    /// <summary>
    /// With no parent the list has no change state of its own: Changed reads false and setting it
    /// does nothing.
    /// </summary>
    private SessionItem m_parent;
    /// <summary> The parent object, if there is one. </summary>
    public SessionItem Parent
    {
      set { m_parent = value; }
      get { return m_parent; }
    }

    /// <summary> The change state: if the changed member of the parent objects is true, TimeLine will save the session </summary>
    public virtual bool Changed
    {
      set
      {
        try
        {
          if (null != m_parent)
          {
            // Change state lives only at the top of the parent chain; each list and item forwards
            // to its parent.
            m_parent.Changed = value;
          }
        }
        catch (Exception ex)
        {
          m_iTimeLine.Error(ex);
        }
      }
      get
      {
        try
        {
          if (null != m_parent)
          {
            return m_parent.Changed;
          }
        }
        catch (Exception ex)
        {
          m_iTimeLine.Error(ex);
        }
        return false;
      }
    }
    /// <summary> Constructor </summary>
    /// <param name="iTimeLine"> reference to the ITimeLine, the main instance </param>
    public SessionItemList(ITimeLine iTimeLine)
    {
      m_iTimeLine = iTimeLine;
      m_parent = null;
    }
    /// <summary> Constructor for objects with richer functionality </summary>
    /// <param name="iTimeLine"> reference to the ITimeLine, the main instance </param>
    /// <param name="parent"> The parent object.  E.g. a list of markers that adds itself to a session, so that 
    /// sorting the markers makes the sesseion data changed. </param>
    public SessionItemList(ITimeLine iTimeLine, SessionItem parent)
    {
      m_iTimeLine = iTimeLine;
      // Must be assigned before Changed is set below, otherwise the change flag is silently
      // dropped.
      m_parent = parent;
      // set changed member of parent item
      Changed = true;
    }
    /// <summary>
    /// Overriden: Calls Add and sets the Changed member
    /// </summary>
    public override int Add(object value)
    {
      try
      {
        // we have to set the changed memeber for the ItemList and the Item itself,
        // the Item implements ISessionItem, so we can still save it
        Changed = true;	// the list
        // Only SessionItem values get their Parent set; other objects are stored without a back
        // reference.
        if (value is SessionItem)
        {
          ((SessionItem)value).Parent = this;
        }
        return base.Add(value);
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
      // On failure 0 is returned, which is also a valid index, so callers cannot tell failure from
      // success.
      return 0;
    }
    /// <summary>
    /// Overriden: Calls Add and sets the Changed member
    /// </summary>
    public SessionItem Add(SessionItem item)
    {
      try
      {
        // we have to set the changed memeber for the ItemList and the Item itself,
        // the Item implements ISessionItem, so we can still save it
        Changed = true;			// the list
        item.Parent = this;	// and the parent
        base.Add(item);
        return item;
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
        // Null signals that the item was not added.
        return null;
      }
    }
    /// <summary>
    /// Replace an item by an itemList
    /// </summary>
    public bool Replace(SessionItem item, SessionItemList itemList)
    {
      try
      {
        // An item not in the list leaves the list unchanged and Changed untouched.
        int index = IndexOf(item);
        if (-1 == index)
        {
          return false;
        }

        Changed = true;	// the list

        // remove the item
        Remove(item);

        // and insert the items
        foreach (SessionItem si in itemList)
        {
          // Inserting at an increasing index keeps the replacement items in their original order
          // at the removed item's place.
          si.Parent = this;
          Insert(index, si);
          index++;
        }
        return true;
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
      return false;
    }
  };
}
