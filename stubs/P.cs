namespace Placeholder { class P {} }
