/*
 * Base class for walks over the configuration model. Each hook has an empty body, so a subclass
 * overrides only the hooks it needs and the rest do nothing. Config, driver and device instances,
 * structure definitions, projects and adapters get a preVisit and postVisit pair. Structure
 * members, tags, triggers, endpoints, maps, schemas, UI schemas and message paths get a single
 * visit.
 */
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;


namespace SELLELIN.valreNo.EditModel.Visitors
{
    public abstract class Visitor
    {
        public virtual void preVisit(Config config) { }
        public virtual void postVisit(Config config) { }


        public virtual void preVisit(DrvInst drvInst) { }
        public virtual void postVisit(DrvInst drvInst) { }


        public virtual void preVisit(DevInst devInst) { }
        public virtual void postVisit(DevInst devInst) { }


        public virtual void preVisit(StructDef structDef) { }
        public virtual void postVisit(StructDef structDef) { }

        public virtual void visit(StructMbr structMbr) { }
        public virtual void visit(TagInst tagInst) { }


        public virtual void preVisit(Project proj) { }
        public virtual void postVisit(Project proj) { }


        public virtual void preVisit(Adapter adapter) { }
        public virtual void postVisit(Adapter adapter) { }


        public virtual void visit(Trigger trig) { }
        public virtual void visit(Endpoint endpt) { }

        public virtual void visit(Map map) { }


        public virtual void visit(Schema schema) { }
        public virtual void visit(UISchema uiSchema) { }

        public virtual void visit(MessagePath path) { }


    }
}
