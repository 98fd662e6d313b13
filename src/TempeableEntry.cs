/*
 * Base class whose GetName and SetId throw NotImplementedException unless a subclass overrides
 * them, so calling either on the base fails.
 */
using System;

public class TempeableEntry {
    public virtual string GetName() {
        throw new NotImplementedException("The implementation for GetName must be provided in the implementation of the child class.");
    }

    public virtual void SetId(int newid) {
        throw new NotImplementedException("The implementation for SetId must be provided in the implementation of the child class.");
    }
}
