namespace PridaVik.Models
{
    /// <summary>A row of a raw rating query: an id, a name and an average.</summary>
    public class DynamicData
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public double? Expr1 { get; set; }
    }

    /// <summary>A row of a raw count query.</summary>
    public class DynamicInt
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int Int1 { get; set; }
    }

    /// <summary>A two-level row (e.g. class and student).</summary>
    public class Tree2
    {
        public int ID1 { get; set; }
        public string Name1 { get; set; }
        public int ID2 { get; set; }
        public string Name2 { get; set; }
    }

    /// <summary>A three-level row (e.g. teacher, class and item average).</summary>
    public class Tree3
    {
        public int ID1 { get; set; }
        public string Name1 { get; set; }
        public int ID2 { get; set; }
        public string Name2 { get; set; }
        public int ID3 { get; set; }
        public string Name3 { get; set; }
    }

    /// <summary>Route values that carry only an id.</summary>
    public class vm<T>
    {
        public vm(T id) { this.id = id; }
        public T id { get; private set; }
    }

    /// <summary>EntityDic.FromID codes: where a picker takes its list from, relative to the record.</summary>
    public enum InputConfigFromPIDType
    {
        FromParentID = -1,
        FromGrandpaID = -2,
        FromClassID = -10,
        FromGradeID = -11,
        FromSectionID = -12
    }
}
