namespace X14800;
