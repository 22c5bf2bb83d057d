/*
 * Describes one operation parameter by its CLR type, its name and whether it may be omitted; all
 * three are fixed at construction.
 */
using System;

namespace SimpleRest.Core {
    public class OperationParameter {
        public OperationParameter(Type type, string name, bool isOptional) {
            Type = type;
            Name = name;
            IsOptional = isOptional;
        }

        public Type Type { get; private set; }

        public string Name { get; private set; }

        public bool IsOptional { get; private set; }
    }
}
