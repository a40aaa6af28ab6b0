/*
 * Finds where a structure, named in the constructor, is used as the type of a structure member or
 * of a tag. Each use sets bIsUsed and adds a readable entry to usedByList.
 */
using System.Collections.Generic;


namespace SELLELIN.valreNo.EditModel.Visitors
{
    public class StructInUseVisitor : Visitor
    {
        public bool bIsUsed = false;
        public List<string> usedByList = new List<string>();

        private string structName = null;
        private string parentStructPath = null;

        public StructInUseVisitor(string structName)
        {
            this.structName = structName;
        }

        public override void preVisit(StructDef structDef)
        {
            // Remembered so that visit(StructMbr) can label a matching member as the enclosing
            // structure's path, a dot, and the member name.
            this.parentStructPath = structDef.Path;
        }

        public override void visit(StructMbr structMbr)
        {
            if (structMbr.Type.BaseType == Config.BaseType.STRUCT && structMbr.Type.StructName == structName)
            {
                this.bIsUsed = true;
                this.usedByList.Add("Structure member: " + parentStructPath + "." + structMbr.Name);
            }
        }

        public override void visit(TagInst tagInst)
        {
            if (tagInst.Type.BaseType == Config.BaseType.STRUCT && tagInst.Type.StructName == structName)
            {
                this.bIsUsed = true;
                this.usedByList.Add("Tag: " + tagInst.ShortPath);
            }
        }
    }
}
