// Callers name the framework's context namespace DraraVel.Context as Context (Context.BasicContext).
global using Context = DraraVel.Context;
