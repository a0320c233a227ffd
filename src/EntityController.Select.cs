/*
 * Serves the pick-lists of an entity tree. Select, SelectLeaf and Select3Leaf read FromParentID
 * either as a mode code or as a literal parent ID, turn the mode into a real parent ID derived
 * from ParentID, then load the entities of FromType under that parent for their view. SelectDate
 * and SelectDateTime only hand an unsaved Entity carrying ParentID and Type to a picker view.
 * ListLayerIFrame passes its four parameters, plus the type's display name, to its view through
 * ViewBag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;

namespace PridaVik.Controllers
{
  public partial class EntityController : Controller
  {
    /*@
    在任何选择界面，你都可以使用默认的选择界面对图层按照开关的“图层”列表进行数据列表的显示。你只需要配置一样开关的“图层”列表的数据项目，每行都可以在一个开关图层中找到对应的列表。
    选择列表默认的参数有FromParentID, FromType, ParentID, Type等几个参数。通常你需要包含这几个参数到url之中。
    @*/
    public ViewResult Select(int FromParentID, string FromType, int ParentID, string Type)
    {
      // ParentID and Type go to the view through ViewBag, separately from the listed model.
      ViewBag.ParentID = ParentID;
      ViewBag.Type = Type;
      List<Entity> result;

      // A FromParentID equal to one of the InputConfigFromPIDType codes is overwritten with a
      // derived ID. Any other value falls through and is used as the parent ID itself, so a
      // literal ID equal to one of those codes is read as a mode.
      switch (FromParentID)
      {
        case (int)InputConfigFromPIDType.FromParentID:
          FromParentID = ParentID; break;
        case (int)InputConfigFromPIDType.FromGrandpaID:
          // Grandparent mode: the list is taken from under the parent of the entity whose ID is
          // ParentID.
          FromParentID = getEntity(ParentID).ParentID; break;
        case (int)InputConfigFromPIDType.FromClassID:
          // Starts from the entity at ParentID and asks GetParentTypeID for the ID found under the
          // type name "Class". The next two cases do the same for "Grade" and "Section".
          FromParentID = GetParentTypeID(getEntity(ParentID), "Class"); break;
        case (int)InputConfigFromPIDType.FromGradeID:
          FromParentID = GetParentTypeID(getEntity(ParentID), "Grade"); break;
        case (int)InputConfigFromPIDType.FromSectionID:
          FromParentID = GetParentTypeID(getEntity(ParentID), "Section"); break;
      }
      // Both filters belong to one database query, and ToList runs it once, so the loop below
      // works on loaded objects.
      result = db.Entities.Where(s => s.ParentID == FromParentID).Where(s => s.Type == FromType).ToList();
      foreach (var item in result)
      {
        // Only an exact "FK" in Description marks a row whose Name is passed to GetOrgName and
        // replaced by its result.
        if (item.Description == "FK")
        {
          item.Name = GetOrgName(item.Name);
        }
      }
      // View(result) renders the view named after the action, here Select.
      return View(result);
    }

    /*@
    对于叶子节点，他的下一层是对应的一些数据库表，一些叶子节点的选择你可能只需要显示叶子节点，所以用这个函数。实际上和上面的Selecet是完全等效代码。
    @*/
    public ViewResult SelectLeaf(int FromParentID, string FromType, int ParentID, string Type)
    {
      // The body matches Select. Only the action name differs, so the list renders in the
      // SelectLeaf view.
      ViewBag.ParentID = ParentID;
      ViewBag.Type = Type;
      List<Entity> result;

      switch (FromParentID)
      {
        case (int)InputConfigFromPIDType.FromParentID:
          FromParentID = ParentID; break;
        case (int)InputConfigFromPIDType.FromGrandpaID:
          FromParentID = getEntity(ParentID).ParentID; break;
        case (int)InputConfigFromPIDType.FromClassID:
          FromParentID = GetParentTypeID(getEntity(ParentID), "Class"); break;
        case (int)InputConfigFromPIDType.FromGradeID:
          FromParentID = GetParentTypeID(getEntity(ParentID), "Grade"); break;
        case (int)InputConfigFromPIDType.FromSectionID:
          FromParentID = GetParentTypeID(getEntity(ParentID), "Section"); break;
      }
      result = db.Entities.Where(s => s.ParentID == FromParentID).Where(s => s.Type == FromType).ToList();
      foreach (var item in result)
      {
        if (item.Description == "FK")
        {
          item.Name = GetOrgName(item.Name);
        }
      }

      return View(result);
    }

    /*@
    在选择的界面选择多级时，我们可以选择显示出第三层之后的图层。
    @*/
    public ViewResult Select3Leaf(int FromParentID, string FromType, int ParentID, string Type)
    {
      // The same body again, rendered through the Select3Leaf view.
      ViewBag.ParentID = ParentID;
      ViewBag.Type = Type;
      List<Entity> result;

      switch (FromParentID)
      {
        case (int)InputConfigFromPIDType.FromParentID:
          FromParentID = ParentID; break;
        case (int)InputConfigFromPIDType.FromGrandpaID:
          FromParentID = getEntity(ParentID).ParentID; break;
        case (int)InputConfigFromPIDType.FromClassID:
          FromParentID = GetParentTypeID(getEntity(ParentID), "Class"); break;
        case (int)InputConfigFromPIDType.FromGradeID:
          FromParentID = GetParentTypeID(getEntity(ParentID), "Grade"); break;
        case (int)InputConfigFromPIDType.FromSectionID:
          FromParentID = GetParentTypeID(getEntity(ParentID), "Section"); break;
      }
      result = db.Entities.Where(s => s.ParentID == FromParentID).Where(s => s.Type == FromType).ToList();
      foreach (var item in result)
      {
        if (item.Description == "FK")
        {
          item.Name = GetOrgName(item.Name);
        }
      }
      return View(result);
    }

    /*@
    在选项界面选择一个日期时，显示的选择界面中的对应的一个日期的关联界面。
    @*/
    public ViewResult SelectDate(int ParentID, string Type)
    {
      ViewBag.ParentID = ParentID;
      ViewBag.Type = Type;
      // The Entity is never saved. It only carries ParentID and Type into the date picker's form.
      Entity newEntity = new Entity
      {
        ParentID = ParentID,
        Type = Type
      };
      return View(newEntity);
    }

    /*@
    在选项界面选择一个日期和时间时，显示的选择界面中的对应的一个日期的关联界面。
    @*/
    public ViewResult SelectDateTime(int ParentID, string Type)
    {
      ViewBag.ParentID = ParentID;
      ViewBag.Type = Type;
      // Same as SelectDate, but rendered by the SelectDateTime view.
      Entity newEntity = new Entity
      {
        ParentID = ParentID,
        Type = Type
      };
      return View(newEntity);
    }

    /*@
    显示IFrame时你需要自己传入的数据，这些数据通过IFrame和JS下传，并且把结果返回到图层之中。
    @*/
    public ViewResult ListLayerIFrame(int FromParentID, string FromType, int ParentID, string Type)
    {
      ViewBag.FromParentID = FromParentID;
      ViewBag.FromType = FromType;
      ViewBag.ParentID = ParentID;
      ViewBag.Type = Type;
      // The type's display name comes from the Name of the entry that getEntityDic returns for
      // Type.
      ViewBag.TypeName = getEntityDic(Type).Name;
      // No model is passed, so the view reads all of its inputs from ViewBag.
      return View();
    }
  }
}
