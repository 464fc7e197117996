/*
 * Keeps a set of items split between two check-box trees and lets the user move checked items from
 * one tree to the other. Init stores the caller's available and assigned lists. FillLists then
 * drops from the available list every item whose Id is already assigned, and loads both trees.
 * SetControls runs again after every fill, move and check, and enables each move button only while
 * its source tree has checked items. AddItemsList and RemoveItemsList compare the assigned tree's
 * current contents with AssignedItems, so Init must have run before they are read.
 */
using System;
using System.Windows.Forms;

using qualenix;
using DevExpress.Utils;
using System.Collections.Generic;

namespace qualenix
{
  /// <summary>
  /// Система объектов, используемая для создания универсального диалогового контрола для назначения объектов
  /// </summary>
  public partial class DoubleListControl : QualenixControl
  {
    #region  Public Fields

    /// <summary>
    /// Способ заполнения дерева
    /// </summary>
    public enum FillTypes 
    { 
      /// <summary>
      /// Загрузка по родителям 
      /// </summary>
      ByParents, 
      /// <summary>
      /// Загрузка по наследникам
      /// </summary>
      ByChilds 
    };


    #endregion

    #region Public Properties 
      /// <summary>
      /// Список кандидатов на добавление
      /// </summary>
      public ItemList AddItemsList 
      { 
        get 
        { 
          // Recomputed on every read from the trees' current state, so reads before and after a
          // move can differ.
          return AddItems();
        } 
      }
      /// <summary>
      /// Список кадидатов на удаление
      /// </summary>
      public ItemList RemoveItemsList 
      { 
        get 
        { 
          return RemoveItems();
        } 
      }

      /// <summary>
      /// элементы исходного дерева объектов
      /// </summary>
      public ItemList AssignedTreeItems 
      { 
        get 
        { 
          return new ItemList(AssignedTree.ValueList);
        } 
      }


    #endregion Public Properties 

    #region Member Fields

    public ItemList AvailableItems;
    /// <summary>
    /// Baseline for AddItems and RemoveItems: what was assigned when Init ran; AddItems creates an
    /// empty one if it is null.
    /// </summary>
    public ItemList AssignedItems;
    public Item _currentItem;
    public ItemList _itemList;
    /// <summary>
    /// Defaults to ByParents, the enum's first member, until a caller sets FillType.
    /// </summary>
    private FillTypes _fillType;
    private UniqueType _uniqueType;
    private bool _showNavTree;

    #endregion Member Fields

    #region Constructor

    public DoubleListControl()
    {
      // In design mode InitializeComponent is skipped, so the trees and buttons stay null.
      if (DesignMode) return;
      InitializeComponent();
    }

    /// <summary>
    /// универсальный диалоговый контрол для работы с типизированными деревьями объектов
    /// </summary>
    public DoubleListControl(ItemList availableItems, ItemList assignedItems, Item item)
      : this()
    {
      if (DesignMode) return;
      // Runs after this(), so the trees already exist when Init fills them.
      Init(availableItems, assignedItems, item);
    }

    #endregion Constructor


    #region Public Properties

    /// <summary>
    /// Способ заполнения дерева
    /// </summary>
    public FillTypes FillType
    {
      get { return _fillType; }
      set { _fillType = value; }
    }

    /// <summary>
    /// содержит тип UniqueType исходных списков объектов, т.е. является ли список списком бизнес-ссылок, коммуникаций и тэгов, либо списком составляющих
    /// </summary>
    public UniqueType _UniqueType
    {
      get { return _uniqueType; }
      set { _uniqueType = value; }
    }

    public bool ShowNavigationTree
    {
      get { return _showNavTree; }
      set { _showNavTree = value; }
    }

    public bool AllowGroupByOwner
    {
      // Write-only; Init sets both trees to true, so a value given before Init is overwritten.
      set 
      { 
        AssignedTree.GroupByOwner = value; 
        AvailableTree.GroupByOwner = value; 
      }
    }
    #endregion Public Properties


    /// <summary>
    /// Инициализация контрола
    /// </summary>
    public virtual void Init(ItemList availableItems, ItemList assignedItems, Item item)
    {
      _currentItem = item;
      // Read at Init time, so ShowNavigationTree must be set beforehand; a false value leaves
      // HideCommonTreeNode as the trees had it.
      if (ShowNavigationTree)
      {
        AssignedTree.HideCommonTreeNode = false;
        AvailableTree.HideCommonTreeNode = false;
      }
      AssignedTree.GroupByOwner = true;
      AvailableTree.GroupByOwner = true;

      AssignedTree.ImageList = AvailableTree.ImageList =
        Common.CheckParam("Вид/Крупные иконки в проводнике", false) ? Images.ImageList32 : Images.ImageList;
      // availableItems must not be null here, as its UniqueType is read, although FillLists itself
      // accepts null.
      _UniqueType = availableItems.UniqueType;

      // Both lists are kept by reference, and CheckDoubles removes items from availableItems in
      // place, so the caller's list loses the already assigned items.
      AssignedItems = assignedItems;
      AvailableItems = availableItems;
      FillLists(availableItems, assignedItems);
    }

    /// <summary>
    /// Обновление доступности кнопок переноса
    /// </summary>
    protected override void SetControls()
    {
      base.SetControls();
      // Result holds each tree's checked items; with none checked, the matching move button is
      // disabled.
      setItem.Enabled = (AvailableTree.Result.Length != 0);
      unsetItem.Enabled = (AssignedTree.Result.Length != 0);
    }

    #region Private Methods
    public virtual ItemList CheckDoubles(ItemList availableItems, ItemList assignedItems)
    {
      // With one list null the other is returned unchanged; with both null there is nothing to
      // compare.
      if (availableItems == null && assignedItems == null) return null;
      if (availableItems == null) return assignedItems;
      if (assignedItems == null) return availableItems;

      // Matches are gathered first and removed after the loop, so the list is not changed while
      // foreach walks it. Example: available Ids {1, 2, 3} and assigned {2} leave available {1,
      // 3}.
      ItemList itemsToDelete = new ItemList(_UniqueType);

      foreach (Item thisItem in availableItems)
      {
        if (assignedItems.ContainsId(thisItem.Id))
          itemsToDelete.Add(thisItem);
      }

      int itemsToDeleteCount = itemsToDelete.Count;
      for (int i = 0; i < itemsToDeleteCount; i++)
        availableItems.Remove(itemsToDelete[i]);

      return availableItems;
    }

    public virtual ItemList FillLists(ItemList availableItems, ItemList assignedItems)
    {
      availableItems = CheckDoubles(availableItems, assignedItems);

      if (availableItems != null)
      {
        // Only the available tree is cleared before loading; the assigned tree is added to as it
        // stands.
        AvailableTree.Clear();
        AvailableTree.Add(availableItems);
      }
      if (assignedItems != null)
        AssignedTree.Add(assignedItems);

      SetControls();
      return availableItems;
    }

    public virtual ItemList AddItems()
    {
      ItemList itemsToAdd = new ItemList(_UniqueType);
      if (AssignedTree.ValueList == null)
        return itemsToAdd;

      if (AssignedItems == null)
        AssignedItems = new ItemList(_UniqueType);
      
      // ByParents takes every item now in the assigned tree that AssignedItems does not contain;
      // ByChilds takes the checked items of the assigned tree without comparing them with
      // AssignedItems.
      if (FillType == FillTypes.ByParents)
      {
        foreach (object thisItemTmp in AssignedTree.ValueList)
        {
          Item thisItem = thisItemTmp as Item;
          // Matched with Contains here, while RemoveItems matches by Id.
          if ((thisItem != null) && (! AssignedItems.Contains(thisItem)))
            itemsToAdd.Add(thisItem);
        }
      }
      else
      {
        foreach (object thisItemTmp in AssignedTree.Result)
        {
          Item thisItem = thisItemTmp as Item;
          if (thisItem != null) itemsToAdd.Add(thisItem);
        }
      }
      return itemsToAdd;
    }

    public virtual ItemList RemoveItems()
    {
      ItemList itemsToRemove = new ItemList(_UniqueType);
      if (AssignedItems == null)
        return itemsToRemove;
      // Returns each item of AssignedItems whose Id no longer appears among the assigned tree's
      // values. Example: AssignedItems {A(1), B(2)} with only A left in the tree gives {B}.
      foreach (Item thisItem in AssignedItems)
      {
        if (thisItem != null)
        {
          bool present = false;
          foreach (object thisValueTmp in AssignedTree.ValueList)
          {
            Item thisValue = thisValueTmp as Item;
            if ((thisValue != null) && (thisValue.Id == thisItem.Id))
            {
              present = true;
              break;
            }
          }
          if (!present) itemsToRemove.Add(thisItem);
        }
      }
      return itemsToRemove;
    }

    public virtual ItemList FillNavigationTree()
    {
      return null;
    }

    #endregion Private Methods

    #region Event Metods
    public void DoubleListControl_SizeChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Обработчик переноса "вправо" в диалоге выборки объектов
    /// </summary>
    public virtual void setItem_Click(object sender, EventArgs e)
    {
      // The add comes first, while the checked items are still in the available tree's Result; the
      // removal then takes the same items out.
      AssignedTree.Add(AvailableTree.Result);
      AvailableTree.RemoveItems(AvailableTree.Result);
      SetControls();
    }

    /// <summary>
    /// Обработчик переноса "влево" в диалоге выборки объектов
    /// </summary>
    public virtual void unsetItem_Click(object sender, EventArgs e)
    {
      AvailableTree.Add(AssignedTree.Result);
      AssignedTree.RemoveItems(AssignedTree.Result);
      SetControls();
    }
    #endregion Event Methods

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
        components.Dispose();

      // The lists given to Init are the caller's own (kept, not copied), so they are let go, not
      // cleared.
      AvailableItems = null;
      AssignedItems = null;
      if (_itemList != null)
      {
        _itemList.Clear();
        _itemList = null;
      }
      _currentItem = null;
      base.Dispose(disposing);
    }

    private void AvailableTree_OnCheck(object sender)
    {
      SetControls();
    }

    private void AssignedTree_OnCheck(object sender)
    {
      SetControls();
    }
  }
}
